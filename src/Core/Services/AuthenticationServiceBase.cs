// Plain stand-in for the sign-in service base (GALMEZA.TestExecutive.Core.Services.AuthenticationServiceBase) that
// Services/AuthenticationService.cs derives from; the sign-in itself is not rebuilt. It only keeps the database
// service it is given.
using GALMEZA.TestExecutive.DB.Services;

namespace GALMEZA.TestExecutive.Core.Services;

/// <summary>
/// Stand-in base of the sign-in service: keeps the database service that holds the users.
/// </summary>
public abstract class AuthenticationServiceBase
{
    /// <summary>
    /// The database service used as user manager.
    /// </summary>
    protected TEDatabaseService DatabaseService { get; }

    /// <summary>
    /// Initializes the service on a database service.
    /// </summary>
    /// <param name="databaseService">The database service used as user manager.</param>
    protected AuthenticationServiceBase(TEDatabaseService databaseService)
    {
        DatabaseService = databaseService ?? throw new ArgumentNullException(nameof(databaseService));
    }
}
