using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Settings.Manager;
using GALMEZA.TestExecutive.Core.Services;
using GALMEZA.TestExecutive.DB.Interfaces;
using GALMEZA.TestExecutive.DB.Services;

namespace GALMEZA.TestExecutive.Services;

/// <summary>
/// Offers users authentication functions.
/// </summary>
public class AuthenticationService : AuthenticationServiceBase
{
    /// <summary>
    /// Initializes a new user manager.
    /// </summary>
    /// <param name="databaseService">The database service used as user manager.</param>
    public AuthenticationService(TEDatabaseService databaseService) : base(databaseService)
    {
    }
}
