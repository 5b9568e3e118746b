/*
 * Collects the methods, data tables and scripts from ScriptResourceMapper instances into three
 * sets that only grow, so repeated merges keep each item once.
 */
using System.Collections.Generic;

using GALMEZA.TestExecutive.DB;

namespace GALMEZA.TestExecutive.Importing
{
    public record ScriptResourcesManager
    {
        private readonly HashSet<Method> _methods;
        private readonly HashSet<DataTable> _tables;
        private readonly HashSet<Script> _states;

        /// <summary>
        /// Returns the live set itself, so changes made by a caller show up here too.
        /// </summary>
        public HashSet<Method> Methods => _methods;
        public HashSet<DataTable> Tables => _tables;
        public HashSet<Script> States => _states;

        public ScriptResourcesManager()
        {
            _methods = new HashSet<Method>();
            _tables = new HashSet<DataTable>();
            _states = new HashSet<Script>();
        }

        /// <summary>
        /// Adds each mapper item to the matching set, skipping items already present by their
        /// type's equality, so merging the same mapper twice changes nothing.
        /// </summary>
        public void LeftJoin(ScriptResourceMapper mapper)
        {
            foreach (var method in mapper.Methods)
                Methods.Add(method);
            foreach (var table in mapper.Tables)
                Tables.Add(table);
            foreach (var state in mapper.States)
                States.Add(state);
        }
    }
}
