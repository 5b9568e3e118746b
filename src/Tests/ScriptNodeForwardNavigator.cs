/*
 * Builds, once in the constructor, lookup tables for walking a script's enabled steps forward:
 * from a parent to its first enabled child, then from each child to the next enabled sibling by
 * position. Both dictionaries are keyed by step Id, and the Try methods only read them, so later
 * changes to the script are not seen.
 */
using GALMEZA.TestExecutive.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALMEZA.TestExecutive.Tests
{
    public class ScriptNodeForwardNavigator
    {
        private IDictionary<int, Step> _firstChildDic;

        private IDictionary<int, Step> _nextSiblingDic;

        public ScriptNodeForwardNavigator(Script script)
        {
            Script = script ?? throw new ArgumentNullException(nameof(script));

            GenerateConnectionDictionaries();
        }

        public Script Script { get; }

        public bool TryGetFirstEnabledChild(Step parent, out Step firstChild)
        {
            if(parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            // Returns false when the parent has no enabled children.
            return _firstChildDic.TryGetValue(parent.Id, out firstChild);
        }

        public bool TryGetNextEnabledSibling(Step previousSibling, out Step nextSibling)
        {
            if (previousSibling == null)
            {
                throw new ArgumentNullException(nameof(previousSibling));
            }

            // Returns false for the last enabled child of its parent, or for any step that was
            // never a linked child.
            return _nextSiblingDic.TryGetValue(previousSibling.Id, out nextSibling);
        }

        private void GenerateConnectionDictionaries()
        {
            //give me the enabled step children, grouped by parent, ordered by position
            var enabledChildGroups = Script.Steps
                .Where(s => s.HasEnabledChildren)
                .Select(s => s.Children
                   .Where(c => c.IsEnabled)
                   .OrderBy(d => d.Position)
                );

            _firstChildDic = new Dictionary<int, Step>();
            _nextSiblingDic = new Dictionary<int, Step>();

            foreach(var enabledChildren in enabledChildGroups)
            {
                //the first one is the parent's first child
                var first = enabledChildren.First();
                // Dictionary.Add throws if two groups share a parent Id.
                var parent = first.Parent;
                _firstChildDic.Add(parent.Id, first);

                var previousSibling = first;
                // For enabled children at positions 1, 3 and 4 this links 1 to 3 and 3 to 4, while
                // 4 gets no entry.
                foreach (var nextChild in enabledChildren.Skip(1))
                {
                    _nextSiblingDic.Add(previousSibling.Id, nextChild);
                    previousSibling = nextChild;
                }
            }
        }
    }
}
