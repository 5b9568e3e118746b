/*
 * Base for importable items that report ImportFileType.Json, which JsonIgnore keeps out of
 * Newtonsoft serialization.
 */
using GALMEZA.TestExecutive.Importing.Interfaces;
using Newtonsoft.Json;

namespace GALMEZA.TestExecutive.Importing.Models;

public abstract class JsonImportableItemBase : ImportableItemBase, IImportableItem
{
    [JsonIgnore]
    public ImportFileType ImportFileExtType => ImportFileType.Json;
}
