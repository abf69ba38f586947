// Stand-in of a simulation server's OA services (IVMxOACommandServiceV1 and
// IVMxOADataDictionaryAccessServiceV1), which cannot run here: an in-memory set of catalogs whose
// symbols each have an id, a value and a visibility, set up with AddSymbol by whoever creates it,
// and the job lists and sessions that the command service keeps.
using System.Collections.Generic;
using System.Linq;
using Siemens.SAF.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Stubs
{
    public class OAServicesStandIn : IVMxOACommandServiceV1, IVMxOADataDictionaryAccessServiceV1
    {
        private class Symbol : IVMxOADictionaryRecordV1
        {
            public string ComponentNameThisRecordBelongsTo { get; set; }
            public uint ID { get; set; }
            public string Name { get; set; }
            public object Value { get; set; }
            public bool Visible { get; set; }
        }

        private class JobList
        {
            public string Name;
            public bool Created;
            public readonly List<uint> Jobs = new List<uint>();
        }

        private readonly List<Symbol> _symbols = new List<Symbol>();
        private readonly Dictionary<uint, JobList> _jobLists = new Dictionary<uint, JobList>();
        private readonly HashSet<uint> _sessions = new HashSet<uint>();
        private uint _lastId;

        /// <summary>
        /// Adds a symbol to a catalog and returns its dictionary id.
        /// </summary>
        public uint AddSymbol(string catalogName, string symbolName, object value, bool visible)
        {
            _symbols.Add(new Symbol { ComponentNameThisRecordBelongsTo = catalogName, ID = ++_lastId, Name = symbolName, Value = value, Visible = visible });
            return _lastId;
        }

        /// <summary>
        /// The symbol ids in the created job list of that name, or null when there is none.
        /// </summary>
        public uint[] GetJobs(string jobListName)
        {
            JobList list = _jobLists.Values.FirstOrDefault(l => l.Created && l.Name == jobListName);
            return list?.Jobs.ToArray();
        }

        #region Dictionary

        /// <summary>
        /// The name is the catalog name, a dot, then the element's path.
        /// </summary>
        public IVCResult<IVMxOADictionaryRecordV1> GetDictionaryIdCommand(string symbolName)
        {
            return FindRecord(symbolName, false);
        }

        public IVCResult<IVMxOADictionaryRecordV1> GetDictionaryIdIgnoreVisibilityCommand(string symbolName)
        {
            return FindRecord(symbolName, true);
        }

        private IVCResult<IVMxOADictionaryRecordV1> FindRecord(string symbolName, bool ignoreVisibility)
        {
            int dot = symbolName == null ? -1 : symbolName.IndexOf('.');
            Symbol symbol = dot < 0 ? null : Find(symbolName.Substring(0, dot), symbolName.Substring(dot + 1));
            return symbol != null && (symbol.Visible || ignoreVisibility)
                ? new SUResult<IVMxOADictionaryRecordV1>(symbol)
                : new SUResult<IVMxOADictionaryRecordV1>();
        }

        private Symbol Find(string catalogName, string symbolName)
        {
            return _symbols.FirstOrDefault(s => s.ComponentNameThisRecordBelongsTo == catalogName && s.Name == symbolName);
        }

        private IVCResult<T> Get<T>(string catalogName, string symbolName)
        {
            Symbol symbol = Find(catalogName, symbolName);
            return symbol != null && symbol.Value is T ? new SUResult<T>((T)symbol.Value) : new SUResult<T>();
        }

        private bool Set<T>(string catalogName, string symbolName, T value)
        {
            Symbol symbol = Find(catalogName, symbolName);
            if (symbol == null || !(symbol.Value is T))
                return false;
            symbol.Value = value;
            return true;
        }

        public IVCResult<bool> GetBool(string catalogName, string symbolName) { return Get<bool>(catalogName, symbolName); }
        public IVCResult<byte> GetUInteger_8Bit(string catalogName, string symbolName) { return Get<byte>(catalogName, symbolName); }
        public IVCResult<int> GetInteger_32Bit(string catalogName, string symbolName) { return Get<int>(catalogName, symbolName); }
        public IVCResult<int[]> GetIntegerArray_32Bit(string catalogName, string symbolName) { return Get<int[]>(catalogName, symbolName); }
        public IVCResult<uint[]> GetUIntegerArray_32Bit(string catalogName, string symbolName) { return Get<uint[]>(catalogName, symbolName); }
        public IVCResult<double[]> GetDoubleArray(string catalogName, string symbolName) { return Get<double[]>(catalogName, symbolName); }
        public IVCResult<string[]> GetStringArray(string catalogName, string symbolName) { return Get<string[]>(catalogName, symbolName); }
        public bool SetBool(string catalogName, string symbolName, bool value) { return Set(catalogName, symbolName, value); }
        public bool SetUInteger_8Bit(string catalogName, string symbolName, byte value) { return Set(catalogName, symbolName, value); }

        #endregion

        #region Job lists and sessions

        public IVCResult<uint> CreateJobListInstance(string jobListName, uint jobListByteSize)
        {
            if (string.IsNullOrEmpty(jobListName))
                return new SUResult<uint>();
            _jobLists.Add(++_lastId, new JobList { Name = jobListName });
            return new SUResult<uint>(_lastId);
        }

        public bool CreateJobList(uint jobListId)
        {
            JobList list;
            if (!_jobLists.TryGetValue(jobListId, out list))
                return false;
            list.Created = true;
            return true;
        }

        public bool InsertJobIntoJobList(uint jobListId, uint symbolId)
        {
            return InsertJobArrayIntoJobList(jobListId, new[] { symbolId });
        }

        public bool SetJobArrayOfJobList(uint jobListId, uint[] symbolIds)
        {
            return ChangeJobs(jobListId, symbolIds, true);
        }

        public bool InsertJobArrayIntoJobList(uint jobListId, uint[] symbolIds)
        {
            return ChangeJobs(jobListId, symbolIds, false);
        }

        private bool ChangeJobs(uint jobListId, uint[] symbolIds, bool replace)
        {
            JobList list;
            if (!_jobLists.TryGetValue(jobListId, out list) || !list.Created
                || symbolIds.Any(id => _symbols.All(s => s.ID != id)))
                return false;
            if (replace)
                list.Jobs.Clear();
            list.Jobs.AddRange(symbolIds);
            return true;
        }

        public bool CloseJobList(uint jobListId)
        {
            JobList list;
            if (!_jobLists.TryGetValue(jobListId, out list) || !list.Created)
                return false;
            list.Created = false;
            return true;
        }

        public bool ReleaseJobListInstance(uint jobListId)
        {
            return _jobLists.Remove(jobListId);
        }

        /// <summary>
        /// Needs a created job list of that name; the session id is never zero.
        /// </summary>
        public IVCResult<uint> StartSessionCommand(string jobListName)
        {
            if (GetJobs(jobListName) == null)
                return new SUResult<uint>();
            _sessions.Add(++_lastId);
            return new SUResult<uint>(_lastId);
        }

        public bool EndSessionCommand(uint sessionId)
        {
            return _sessions.Remove(sessionId);
        }

        #endregion
    }
}
