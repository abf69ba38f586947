/*
 * Drives a VMxIOOAStation against one services object that acts as both its command service and
 * its data dictionary service, so the tests can seed symbols and read job lists directly. The
 * constructor registers PLC symbols of several types, one of them not visible, plus the
 * modified-symbol list. Each test builds its station through a small data provider. The tests
 * follow the order Initialize, then reads, writes and job calls, then Finalize, and check that
 * calls out of that order, or with null or unknown input, are refused.
 */
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Stubs;
using Xunit;

namespace Utilities.Tests
{
    public class OAStationTests
    {
        /// <summary>
        /// Carries only the two services, the job list name and its byte size into the station.
        /// Null services or a null name make Initialize fail.
        /// </summary>
        private class DataProvider : IVMxIOOAStationDataProvider
        {
            public IVMxOACommandServiceV1 OACommandService { get; set; }
            public IVMxOADataDictionaryAccessServiceV1 DataDictionaryAccessService { get; set; }
            public string JobListName { get; set; }
            public uint JobListByteSize { get; set; }
        }

        private readonly OAServicesStandIn _services = new OAServicesStandIn();
        /// <summary>
        /// Ids returned by AddSymbol, kept so the tests can compare them with the identities and
        /// job lists the station reports.
        /// </summary>
        private readonly uint _startId;
        private readonly uint _countId;
        private readonly uint _hiddenId;

        public OAStationTests()
        {
            _startId = _services.AddSymbol("PLC", "DB1.Start", true, true);
            _services.AddSymbol("PLC", "DB1.Mode", (byte)3, true);
            _countId = _services.AddSymbol("PLC", "DB1.Count", 7, true);
            _services.AddSymbol("PLC", "DB1.Positions", new[] { 1.5, -2.0 }, true);
            _services.AddSymbol("PLC", "DB1.Ids", new[] { 4, 5 }, true);
            _services.AddSymbol("PLC", "DB1.Names", new[] { "X", "Y" }, true);
            // Registered with false as the last argument, this symbol is not found by ReadIdentity
            // but is found by ReadIdentityIgnoreVisibility.
            _hiddenId = _services.AddSymbol("PLC", "DB1.Hidden", 1, false);
            // GetModifiedPLCSymbols reads this entry, so its values 1 and 3 come back unchanged.
            _services.AddSymbol("PLCSimAdv", "ModifiedPLCSymbols", new uint[] { 1, 3 }, true);
        }

        private VMxIOOAStation NewStation(string jobListName = "Jobs")
        {
            return new VMxIOOAStation(new DataProvider
            {
                OACommandService = _services,
                DataDictionaryAccessService = _services,
                JobListName = jobListName,
                JobListByteSize = 1024
            });
        }

        [Fact]
        public void StationReadsWritesAndRunsJobs()
        {
            var station = NewStation();
            Assert.True(station.Initialize());

            // A full name splits at its first dot into catalog and symbol: "PLC.DB1.Start" gives
            // "PLC" and "DB1.Start".
            var start = station.ReadIdentity("PLC.DB1.Start").Value;
            Assert.Equal("PLC", start.CatalogName);
            Assert.Equal("DB1.Start", start.SymbolName);
            Assert.Equal(_startId, start.ID);
            Assert.True(station.GetBitValue(start).Value);
            // Each set goes to the services, and the following get reads the new value back from
            // the same store.
            Assert.True(station.SetBitValue(start, false));
            Assert.False(station.GetBitValue(start).Value);

            var mode = station.ReadIdentity("PLC.DB1.Mode").Value;
            Assert.Equal((byte)3, station.GetByteValue(mode).Value);
            Assert.True(station.SetByteValue(mode, 9));
            Assert.Equal((byte)9, station.GetByteValue(mode).Value);
            Assert.Equal(7, station.GetSignedInteger32Value(station.ReadIdentity("PLC.DB1.Count").Value).Value);
            Assert.Equal(new[] { 1.5, -2.0 }, station.GetDoubleArray(station.ReadIdentity("PLC.DB1.Positions").Value).Value);
            Assert.Equal(new[] { 4, 5 }, station.GetSignedInteger32BitArray(station.ReadIdentity("PLC.DB1.Ids").Value).Value);
            Assert.Equal(new[] { "X", "Y" }, station.GetStringArray(station.ReadIdentity("PLC.DB1.Names").Value).Value);
            Assert.Equal(new uint[] { 1, 3 }, station.GetModifiedPLCSymbols().Value);

            Assert.False(station.ReadIdentity("PLC.DB1.Hidden").Succeeded);
            Assert.Equal(_hiddenId, station.ReadIdentityIgnoreVisibility("PLC.DB1.Hidden").Value.ID);

            // InsertJob appends the symbol's id to the named job list. SetJobArray then replaces
            // the whole list and InsertJobArray appends to it, which leaves count, hidden, start.
            Assert.True(station.InsertJob(start));
            Assert.Equal(new[] { _startId }, _services.GetJobs("Jobs"));
            Assert.True(station.SetJobArray(new[] { _countId, _hiddenId }));
            Assert.True(station.InsertJobArray(new[] { _startId }));
            Assert.Equal(new[] { _countId, _hiddenId, _startId }, _services.GetJobs("Jobs"));

            // Finalize removes the job list, so the list reads as null afterwards. A second
            // Finalize is refused.
            Assert.True(station.Finalize());
            Assert.Null(_services.GetJobs("Jobs"));
            Assert.False(station.Finalize());
        }

        [Fact]
        public void StationWithoutProviderOrServicesRefuses()
        {
            var identity = new VMxIOOAElementIdentity { CatalogName = "PLC", SymbolName = "DB1.Start", ID = _startId };
            // Covers both a null provider and a provider whose services are null. Every call must
            // fail without throwing.
            foreach (var station in new[] { new VMxIOOAStation(null), new VMxIOOAStation(new DataProvider { JobListName = "Jobs" }) })
            {
                Assert.False(station.Initialize());
                Assert.False(station.Finalize());
                Assert.False(station.ReadIdentity("PLC.DB1.Start").Succeeded);
                Assert.False(station.GetBitValue(identity).Succeeded);
                Assert.False(station.GetDoubleArray(identity).Succeeded);
                Assert.False(station.GetStringArray(identity).Succeeded);
                Assert.False(station.SetBitValue(identity, true));
                Assert.False(station.GetModifiedPLCSymbols().Succeeded);
                Assert.False(station.InsertJob(identity));
                Assert.False(station.SetJobArray(new uint[0]));
                Assert.False(station.InsertJobArray(new uint[0]));
            }
        }

        [Fact]
        public void StationRefusesBadInput()
        {
            var station = NewStation();
            // Finalize and InsertJob are refused until Initialize has run.
            Assert.False(station.Finalize());
            Assert.False(station.InsertJob(new VMxIOOAElementIdentity { ID = _startId }));
            Assert.True(station.Initialize());

            Assert.False(station.ReadIdentity(" ").Succeeded);
            Assert.False(station.ReadIdentityIgnoreVisibility(null).Succeeded);
            Assert.False(station.ReadIdentity("PLC.DB1.Unknown").Succeeded);
            // A name without a dot has no catalog part and is refused, as are blank, null and
            // unknown names.
            Assert.False(station.ReadIdentity("NoCatalog").Succeeded);

            var count = station.ReadIdentity("PLC.DB1.Count").Value;
            Assert.False(station.SetValue(count, 8));
            // Count holds an int, so bit and byte access to it are refused. The generic SetValue
            // with 8 is refused as well.
            Assert.False(station.SetBitValue(count, true));
            Assert.False(station.GetByteValue(count).Succeeded);
            Assert.False(station.GetBitValue(null).Succeeded);
            Assert.False(station.GetSignedInteger32BitArray(null).Succeeded);
            Assert.False(station.GetStringArray(null).Succeeded);
            Assert.False(station.SetByteValue(null, 1));

            Assert.False(station.InsertJob(null));
            // Id 999 was never registered, so inserting it, or setting it as the job list, fails.
            Assert.False(station.InsertJob(new VMxIOOAElementIdentity { ID = 999 }));
            Assert.False(station.SetJobArray(null));
            Assert.False(station.InsertJobArray(null));
            Assert.False(station.SetJobArray(new uint[] { 999 }));
            Assert.True(station.Finalize());

            // A null job list name makes Initialize fail.
            Assert.False(NewStation(null).Initialize());
        }
    }
}
