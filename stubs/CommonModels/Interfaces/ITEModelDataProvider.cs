// Stands in for the maker's GALMEZA.CommonModels.Interfaces ITEModelDataProvider: the provider of the current
// product model's data, handed to test methods and to the tester configuration. No member of it is called.
namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// Provides the data of the product model currently selected on a nest.
/// </summary>
public interface ITEModelDataProvider
{
}
