/*
 * A group key paired with a read-only, non-empty list of distinct logical unit indices, validated
 * on construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALMEZA.TestExecutive.Tests.Models;

public sealed class VirtualNestGroupDefinition
  {
  public VirtualNestGroupDefinition(string key, IEnumerable<int> unitIndices)
    {
    ArgumentException.ThrowIfNullOrWhiteSpace(key);
    ArgumentNullException.ThrowIfNull(unitIndices);
    // Keys longer than 300 characters are rejected.
    if (key.Length > 300)
        throw new ArgumentException("The group key exceeds the persisted name limit.",nameof(key));
    Key = key;
    // The indices are snapshotted into an array first, then checked. For example, [1, 2, 2] fails
    // because it has 2 distinct values against 3 entries.
    UnitIndices = Array.AsReadOnly(unitIndices.ToArray());
    if (UnitIndices.Count == 0 || UnitIndices.Distinct().Count() != UnitIndices.Count)
        throw new ArgumentException("A group requires distinct logical unit indices.",nameof(unitIndices));
    }

  public string Key { get; }
  public IReadOnlyList<int> UnitIndices { get; }
  }
