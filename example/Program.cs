using System;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Stubs;

namespace Example
{
    /// <summary>
    /// A caller's part: OA services (here the stand-in from stubs/) and the job list settings.
    /// </summary>
    internal class DataProvider : IVMxIOOAStationDataProvider
    {
        public IVMxOACommandServiceV1 OACommandService { get; set; }
        public IVMxOADataDictionaryAccessServiceV1 DataDictionaryAccessService { get; set; }
        public string JobListName { get; set; }
        public uint JobListByteSize { get; set; }
    }

    internal static class Program
    {
        private static int Main()
        {
            var services = new OAServicesStandIn();
            services.AddSymbol("PLC", "DB1.Count", 42, true);

            var station = new VMxIOOAStation(new DataProvider
            {
                OACommandService = services,
                DataDictionaryAccessService = services,
                JobListName = "ExampleJobs",
                JobListByteSize = 1024
            });
            if (!station.Initialize())
                return 1;
            IVMxIOOAElementIdentity count = station.ReadIdentity("PLC.DB1.Count").Value;
            Console.WriteLine("OA station: {0}.{1} (id {2}) = {3}", count.CatalogName, count.SymbolName, count.ID,
                station.GetSignedInteger32Value(count).Value);
            Console.WriteLine("OA station: job inserted: {0}", station.InsertJob(count));
            Console.WriteLine("OA station: finalized: {0}", station.Finalize());

            using (var sharedMemory = new VCShmHelper(false))
            {
                if (!sharedMemory.CreateSharedMemory("ExampleNcuShm", (ulong)VCNcuShmHeader.ByteSize()))
                    return 1;
                new VCNcuShmHeader(1, "ExampleNcuShm").WriteToSharedMemory(sharedMemory, 0);
                var header = new VCNcuShmHeader();
                header.ReadFromSharedMemory(sharedMemory);
                Console.WriteLine("NCU header: name {0}, version {1}, size {2}, valid {3}",
                    header.SharedMemoryName, header.HeaderVersion, header.HeaderSize, header.IsValid());
            }
            return 0;
        }
    }
}
