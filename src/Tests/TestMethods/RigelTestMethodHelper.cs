/*
 * Moves bytes between step data and the test variable store, driven by named step parameters.
 * SaveToVariable hex-encodes a slice of received bytes into a variable. The replace methods decode
 * hex text, given directly or read from a variable, into the transmit buffer from an offset. Each
 * returns early when its parameters are unset and throws when the offset or slice falls outside
 * the buffer.
 */
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Core.Models;
using GALMEZA.Utilities;
using Serilog;

namespace GALMEZA.TestExecutive.Tests.TestMethods;

internal static class RigelTestMethodHelper
{
    internal static void SaveToVariable(ITestVariableManager variableManager, ReadOnlySpan<byte> rx, StepExecutionInput parameters)
    {
        // Save to Variables
        string varSaveName = parameters.GetStepParameterValue("Save to Variable");

        if (string.IsNullOrEmpty(varSaveName))
        {
            return;
        }

        int varStartIndex = parameters.GetStepParameterValue<int>("Position to Save");
        int varSize = parameters.GetStepParameterValue<int>("Size to Save");

        if (rx.Length == 0)
        {
            throw new Exception("Cannot save to variable, no data");
        }

        // Example: position 2, size 3 on 4 bytes gives 5 > 4 and throws; on 5 bytes it passes.
        if (varStartIndex + varSize > rx.Length)
        {
            throw new Exception($"Slice out of range: position {varStartIndex} + size {varSize} exceeds data length {rx.Length}");
        }


        Log.Information("saving to variable: {Var} pos: {Pos} sz: {Sz}", varSaveName, varStartIndex, varSize);

        // The range end is exclusive, so with those numbers bytes 2 to 4 become six hex
        // characters.
        string strToSave = Convert.ToHexString(rx[varStartIndex..(varStartIndex + varSize)]);

        Log.Information("value to save is: {Value}", strToSave);
        variableManager.AddVariable(varSaveName, strToSave);
    }

    internal static void ReplaceDataIfNeeded(Span<byte> tx, StepExecutionInput parameters)
    {
        // Tx data replace
        byte replaceTxOffset = parameters.GetStepParameterValueOrDefault<byte>("TxReplaceOffset");
        string replaceTxData = parameters.GetStepParameterValue("TxReplaceData");

        // An offset of 0 counts as unset, so replacement can never start at the first byte.
        if (replaceTxOffset == 0 || string.IsNullOrEmpty(replaceTxData))
        {
            return;
        }

        // An offset equal to the length passes this check and yields an empty target slice.
        if (replaceTxOffset > tx.Length)
        {
            throw new IndexOutOfRangeException($"offset: {replaceTxOffset} exceeds span length: {tx.Length}");
        }

        StringUtilities.HexStringToSpan(replaceTxData, tx[replaceTxOffset..]);
    }

    internal static void ReplaceDataFromVariable(ITestVariableManager variableManager, Span<byte> tx, StepExecutionInput parameters)
    {
        // Tx data replace
        byte replaceTxOffset = parameters.GetStepParameterValueOrDefault<byte>("TxVarReplaceOffset");
        string replaceTxVarKey = parameters.GetStepParameterValue("TxVarReplaceKey");

        if (replaceTxOffset == 0 || string.IsNullOrEmpty(replaceTxVarKey))
        {
            return;
        }

        if (replaceTxOffset > tx.Length)
        {
            throw new IndexOutOfRangeException($"offset: {replaceTxOffset} exceeds span length: {tx.Length}");
        }

        var variableData = variableManager.GetValue(replaceTxVarKey);

        // A set key whose variable is empty is an error, unlike unset parameters, which just skip.
        if (string.IsNullOrEmpty(variableData))
        {
            throw new InvalidDataException($"Variable: {replaceTxVarKey} is empty, nothing to copy");
        }

        StringUtilities.HexStringToSpan(variableData, tx[replaceTxOffset..]);
    }
}
