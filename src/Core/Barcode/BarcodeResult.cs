namespace GALMEZA.TestExecutive.Core.Barcode
{
    /// <summary>
    /// The outcome of reading one barcode.
    /// </summary>
    public enum BarcodeResult
    {
        /// <summary>The barcode was read and belongs to the loaded model, or names no model.</summary>
        Ok,
        /// <summary>The barcode names another model than the loaded one, and that model's script exists.</summary>
        ChangeModel,
        /// <summary>The barcode was read already for another nest.</summary>
        Duplicate,
        /// <summary>The scanner failed.</summary>
        Error,
        /// <summary>The barcode names a model that is no script in the database.</summary>
        NotFoundInScriptList,
        /// <summary>The scanner gave no barcode.</summary>
        NotRead,
        /// <summary>No barcode came before the configured timeout.</summary>
        Timeout,
        /// <summary>The reading was cancelled.</summary>
        OperationCancelled,
        /// <summary>The model pattern of the settings is no valid regular expression.</summary>
        RegexError,
        /// <summary>The barcode is not valid.</summary>
        Invalid,
        /// <summary>The barcode is shorter than the configured minimum.</summary>
        MinSize,
    }
}
