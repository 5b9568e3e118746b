/*
 * Describes an export item: its target file path and the item.
 */
namespace GALMEZA.TestExecutive.Exporting
{
	public interface IExportableItemData
	{
		string Filepath { get; }
		object Item { get; }

	}
}
