/*
 * Base for importable items that always report ImportFileType.Ini as their file type.
 */
using GALMEZA.TestExecutive.Importing.Interfaces;

namespace GALMEZA.TestExecutive.Importing.Models;

public abstract class IniImportableItemBase : ImportableItemBase, IImportableItem
{
    public ImportFileType ImportFileExtType => ImportFileType.Ini;
}
