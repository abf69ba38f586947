#region Using Directives

using System;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;

#endregion

namespace Siemens.VirtualCommisioning.Utilities
{
	/// <summary>
	/// Encapsulates basic stuff for communication with EvoExec via accessing PLCSimAdv catalogs through OA.
	/// </summary>
	public class VMxIOOAStation : IVMxIOOAStation
	{
		#region Fields

		/// <summary>
		/// Both IDs stay zero until Initialize gets that far. The job list ID is used by every job
		/// method and by DestroyJobList, and the session ID by Finalize.
		/// </summary>
		private readonly IVMxIOOAStationDataProvider _oaStationDataProvider;
		private uint _oaJobListId;
		private uint _oaSessionId;

		#endregion

		#region Constructor

		/// <summary>
		/// .ctor
		/// </summary>
		/// <param name="oaStationDataProvider">Provider of the OA services and job list settings.</param>
		public VMxIOOAStation(IVMxIOOAStationDataProvider oaStationDataProvider)
		{
			_oaStationDataProvider = oaStationDataProvider;
			// Zero marks that no session has been started, and Finalize checks for it before
			// ending anything.
			_oaSessionId = 0;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Initializes the OA station.
		/// </summary>
		/// <returns>'True' if init procedures are successful, 'false' otherwise.</returns>
		public bool Initialize()
		{
			if (_oaStationDataProvider == null)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access data provider!");
				return false;
			}

			if (_oaStationDataProvider.OACommandService == null)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access command provider!");
				return false;
			}

			// The job list is created before the session starts, and the session is started under
			// the same job list name, so this order has to stay.
			if (!CreateJobList())
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't create job list!");
				return false;
			}

			// Start OA session
			IVCResult<uint> rtnVal = _oaStationDataProvider.OACommandService.StartSessionCommand(_oaStationDataProvider.JobListName);
			if (!rtnVal.Succeeded)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't start session!");
				DestroyJobList();
				return false;
			}

			// The ID is stored only on success and is what Finalize later passes to
			// EndSessionCommand.
			_oaSessionId = rtnVal.Value;

			SLBTracer.Text(SLBTraceLevelProvider.Inf(), "VMxIO OA Station has been initialized.");

			return true;
		}

		/// <summary>
		/// Finalizes the OA station.
		/// </summary>
		/// <returns>'True' if terminate procedures are successful, 'false' otherwise.</returns>
		public bool Finalize()
		{
			IVMxOACommandServiceV1 oaCommandService = _oaStationDataProvider?.OACommandService;
			if (oaCommandService == null)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access command provider!");
				return false;
			}

			// Zero means Initialize never reached a started session, so neither the session is
			// ended nor the job list destroyed.
			if (_oaSessionId == 0)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid session id!");
				return false;
			}

			// Teardown runs in reverse of setup: the session ends before the job list goes away,
			// and if ending fails the job list is left as it is.
			if (!oaCommandService.EndSessionCommand(_oaSessionId))
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't end session!");
				return false;
			}

			if (!DestroyJobList())
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't destroy job list!");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Reads the identity of the element.
		/// </summary>
		/// <param name="symbolName">Catalog name including element path</param>
		/// <returns>Identity of element.</returns>
		public IVCResult<IVMxIOOAElementIdentity> ReadIdentity(string symbolName)
		{
			return ReadIdentity(symbolName, false);
		}

		/// <summary>
		///     Reads the identity of the element. Catalog visibility is ignored.
		/// </summary>
		/// <param name="symbolName">Catalog name including element path</param>
		/// <returns>Indenity of element.</returns>
		public IVCResult<IVMxIOOAElementIdentity> ReadIdentityIgnoreVisibility(string symbolName)
		{
			return ReadIdentity(symbolName, true);
		}

		/// <summary>
		/// Shared by both public ReadIdentity variants. Every failure is traced and returns a
		/// result created without a value instead of throwing.
		/// </summary>
		private IVCResult<IVMxIOOAElementIdentity> ReadIdentity(string symbolName, bool ignoreVisibility)
		{
			// Null, empty and whitespace-only names are rejected before the service is contacted.
			if (string.IsNullOrWhiteSpace(symbolName))
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid symbol!");
				return new VCResult<IVMxIOOAElementIdentity>();
			}

			IVMxOACommandServiceV1 oaCommandService = _oaStationDataProvider?.OACommandService;
			if (oaCommandService == null)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access command provider!");
				return new VCResult<IVMxIOOAElementIdentity>();
			}

			IVCResult<IVMxOADictionaryRecordV1> rtnVal;

			if (ignoreVisibility)
			{
				rtnVal = oaCommandService.GetDictionaryIdIgnoreVisibilityCommand(symbolName);
			}
			else
			{
				rtnVal = oaCommandService.GetDictionaryIdCommand(symbolName);
			}

			if (!rtnVal.Succeeded)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read dictionary information!");
				return new VCResult<IVMxIOOAElementIdentity>();
			}

			// If the service reports success with a null record, ToElementIdentity yields null,
			// and it is still wrapped as a successful result.
			return new VCResult<IVMxIOOAElementIdentity>(rtnVal.Value.ToElementIdentity(), true);
		}

		#region - Read value methods - 

		/// <summary>
		/// Retrieves the value of a given item in a given catalog.
		/// </summary>
		/// <param name="elementIdentity">Identity of given element.</param>
		/// <returns>Result containing the 'BOOL' value.</returns>
		public IVCResult<bool> GetBitValue(IVMxIOOAElementIdentity elementIdentity)
		{
			return GetValue<bool>(elementIdentity);
		}

		/// <summary>
		/// Retrieves the value of a given item in a given catalog.
		/// </summary>
		/// <param name="elementIdentity">Identity of given element.</param>
		/// <returns>Result containing the 'BYTE' value.</returns>
		public IVCResult<byte> GetByteValue(IVMxIOOAElementIdentity elementIdentity)
		{
			return GetValue<byte>(elementIdentity);
		}

		/// <summary>
		/// Retrieves the value of a given item in a given catalog.
		/// </summary>
		/// <param name="elementIdentity">Identity of given element.</param>
		/// <returns>Result containing the 'DINT' value.</returns>
		public IVCResult<int> GetSignedInteger32Value(IVMxIOOAElementIdentity elementIdentity)
		{
			return GetValue<int>(elementIdentity);
		}

		/// <summary>
		/// Reads the array value of the symbol ('LREAL[]').
		/// </summary>
		/// <param name="elementIdentity">Identity of given element.</param>
		/// <returns>'LREAL[]'.</returns>
		public IVCResult<double[]> GetDoubleArray(IVMxIOOAElementIdentity elementIdentity)
		{
			return GetArrayValue<double>(elementIdentity);
		}

		/// <summary>
		/// Reads the array value of the symbol ('DINT[]').
		/// </summary>
		/// <param name="elementIdentity">Identity of given element.</param>
		/// <returns>'DINT[]'.</returns>
		public IVCResult<int[]> GetSignedInteger32BitArray(IVMxIOOAElementIdentity elementIdentity)
		{
			return GetArrayValue<int>(elementIdentity);
		}

		#endregion

		#region - Write value methods -

		/// <summary>
		/// Sets the value of a given item in a given catalog.
		/// </summary>
		/// <param name="elementIdentity">Identity of given element.</param>
		/// <param name="value">Value to set.</param>
		/// <returns>'True' if successful, 'false' otherwise.</returns>
		public bool SetBitValue(IVMxIOOAElementIdentity elementIdentity, bool value)
		{
			return SetValue<bool>(elementIdentity, value);
		}

		/// <summary>
		/// Sets the value of a given item in a given catalog.
		/// </summary>
		/// <param name="elementIdentity">Identity of given element.</param>
		/// <param name="value">Value to set.</param>
		/// <returns>'True' if successful, 'false' otherwise.</returns>
		public bool SetByteValue(IVMxIOOAElementIdentity elementIdentity, byte value)
		{
			return SetValue<byte>(elementIdentity, value);
		}

		#endregion

		#region - PLCSimAdv specific value access -

		/// <summary>
		/// Reads the PLCSimAdv catalog "ModifiedPLCSymbols".
		/// </summary>
		/// <returns>'UDINT' array.</returns>
		public IVCResult<uint[]> GetModifiedPLCSymbols()
		{
			IVMxOADataDictionaryAccessServiceV1 oaDictionaryAccessService = _oaStationDataProvider?.DataDictionaryAccessService;
			if (oaDictionaryAccessService == null)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access catalog access service!");
				return new VCResult<uint[]>();
			}

			// The catalog and symbol are fixed names rather than taken from an element identity.
			// The service's own result is passed on only when it succeeded, and a fresh one is
			// returned otherwise.
			IVCResult<uint[]> rtnVal = oaDictionaryAccessService.GetUIntegerArray_32Bit(VMxIOOADefinition.DataSourceComponent, VMxIOOADefinition.ModifiedPLCSymbolsDictionaryEntryName);
			if (rtnVal.Succeeded == false)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't get catalog value!");
				return new VCResult<uint[]>();
			}

			return rtnVal;
		}

		#endregion

		#region - String and general array methods - 

		/// <summary>
		/// Reads the 'String[]'-array value of the symbol.
		/// </summary>
		/// <param name="elementIdentity">Identity of given element.</param>
		/// <returns>'String[]' array.</returns>
		public IVCResult<string[]> GetStringArray(IVMxIOOAElementIdentity elementIdentity)
		{
			IVCResult<string[]> rtnVal = new VCResult<string[]>();

			IVMxOADataDictionaryAccessServiceV1 oaDictionaryAccessService = _oaStationDataProvider?.DataDictionaryAccessService;
			if (oaDictionaryAccessService == null)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
				return rtnVal;
			}

			if (elementIdentity == null)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access element identity!");
				return rtnVal;
			}

			// Unlike the typed reads, the service result is returned as is and a failure is not
			// traced here.
			return oaDictionaryAccessService.GetStringArray(
					elementIdentity.CatalogName,
					elementIdentity.SymbolName);
		}

		/// <summary>
		/// Only int and double arrays are supported. The cast goes through object because
		/// IVCResult&lt;int[]&gt; cannot be converted to IVCResult&lt;T[]&gt; directly for an open
		/// T.
		/// </summary>
		private IVCResult<T[]> GetArrayValue<T>(IVMxIOOAElementIdentity elementIdentity) where T : struct
		{
			IVCResult<T[]> rtnVal = new VCResult<T[]>();

			IVMxOADataDictionaryAccessServiceV1 oaDictionaryAccessService = _oaStationDataProvider?.DataDictionaryAccessService;
			if (oaDictionaryAccessService == null)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
				return rtnVal;
			}

			if (elementIdentity == null)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access element identity!");
				return rtnVal;
			}

			// The type code is only known at run time, so an unsupported T compiles and is turned
			// away here with a result created without a value.
			switch (Type.GetTypeCode(typeof(T)))
			{
				case TypeCode.Int32:
					return (IVCResult<T[]>)(object)
						oaDictionaryAccessService.GetIntegerArray_32Bit(
							elementIdentity.CatalogName,
							elementIdentity.SymbolName);

				case TypeCode.Double:
					return (IVCResult<T[]>)(object)
						oaDictionaryAccessService.GetDoubleArray(
							elementIdentity.CatalogName,
							elementIdentity.SymbolName);
			}

			SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Unsupported type!");

			return rtnVal;
		}
		
		#endregion

		#region - V1 methods (deprecated) -

		/// <summary>
		/// Reads cover bool, byte and int, while SetValue covers only bool and byte.
		/// </summary>
		private IVCResult<T> GetValue<T>(IVMxIOOAElementIdentity elementIdentity) where T : struct
		{
			IVMxOADataDictionaryAccessServiceV1 oaDictionaryAccessService = _oaStationDataProvider?.DataDictionaryAccessService;
			if (oaDictionaryAccessService == null)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
				return new VCResult<T>();
			}

			if (elementIdentity == null)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access element identity!");
				return new VCResult<T>();
			}

			switch (Type.GetTypeCode(typeof(T)))
			{
				case TypeCode.Boolean:
					return
						(IVCResult<T>)(object)oaDictionaryAccessService.GetBool(elementIdentity.CatalogName, elementIdentity.SymbolName);
				case TypeCode.Byte:
					return
						(IVCResult<T>)(object)oaDictionaryAccessService.GetUInteger_8Bit(elementIdentity.CatalogName, elementIdentity.SymbolName);
				case TypeCode.Int32:
					return
						(IVCResult<T>)(object)oaDictionaryAccessService.GetInteger_32Bit(elementIdentity.CatalogName, elementIdentity.SymbolName);
				default:
					SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Unsupported type!");
					return new VCResult<T>();
			}
		}

		/// <summary>
		/// Sets the value of a given item in a given catalog.
		/// </summary>
		/// <param name="elementIdentity">Identity of given element.</param>
		/// <param name="value">Value to set.</param>
		/// <returns>'True' if successful, 'false' otherwise.</returns>
		public bool SetValue<T>(IVMxIOOAElementIdentity elementIdentity, T value) where T : struct
		{
			// Any struct T compiles, but only bool and byte reach the service. Other types are
			// traced and return false without a call.
			IVMxOADataDictionaryAccessServiceV1 oaDictionaryAccessService = _oaStationDataProvider?.DataDictionaryAccessService;
			if (oaDictionaryAccessService == null)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
				return false;
			}

			if (elementIdentity == null)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access element identity!");
				return false;
			}

			// Determine type
			switch (Type.GetTypeCode(typeof(T)))
			{
				case TypeCode.Boolean:
					// Boxing to object and unboxing to bool matches the type, because the type
					// code was checked just above.
					return oaDictionaryAccessService.SetBool(elementIdentity.CatalogName, elementIdentity.SymbolName, (bool)(object)value);
				case TypeCode.Byte:
					return oaDictionaryAccessService.SetUInteger_8Bit(elementIdentity.CatalogName, elementIdentity.SymbolName, (byte)(object)value);
				default:
					SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Unsupported type!");
					return false;
			}
		}

		#endregion

		#region - OA Jobs -

		/// <summary>
		/// Creation takes two steps: the instance is created with the configured name and byte
		/// size, then its shared memory is made. The ID is stored after the first step, so it is
		/// kept even if the second step fails.
		/// </summary>
		private bool CreateJobList()
		{
			if (_oaStationDataProvider?.OACommandService == null)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access command provider!");
				return false;
			}

			// Create job list instance
			IVCResult<uint> rtnVal =
				_oaStationDataProvider.OACommandService.CreateJobListInstance(
					_oaStationDataProvider.JobListName,
					_oaStationDataProvider.JobListByteSize);
			if (!rtnVal.Succeeded)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't create job list!");
				return false;
			}

			_oaJobListId = rtnVal.Value;

			// Create job list
			if (!_oaStationDataProvider.OACommandService.CreateJobList(_oaJobListId))
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't create job list shared memory!");
				_oaStationDataProvider.OACommandService.ReleaseJobListInstance(_oaJobListId);
				return false;
			}

			return true;
		}

		/// <summary>
		/// This reverses CreateJobList: the job list is closed before its instance is released.
		/// </summary>
		private bool DestroyJobList()
		{
			if (_oaStationDataProvider?.OACommandService == null)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access OACommandService!");
				return false;
			}

			// Close job list
			if (!_oaStationDataProvider.OACommandService.CloseJobList(_oaJobListId))
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't close job list!");
				return false;
			}

			// Release job list instance
			if (!_oaStationDataProvider.OACommandService.ReleaseJobListInstance(_oaJobListId))
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot release joblist!");
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Insert new job in job list.
		/// </summary>
		/// <param name="elementIdentity">Identity of the symbol which will be read during each IPO cycle.</param>
		/// <returns>'True' if successful, 'false' otherwise.</returns>
		public bool InsertJob(IVMxIOOAElementIdentity elementIdentity)
		{
			if (elementIdentity == null)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "No element provided!");
				return false;
			}

			if (_oaStationDataProvider?.OACommandService == null)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access OACommandService!");
				return false;
			}

			// The job goes into the list created by Initialize, and before that the job list ID is
			// still zero.
			if (!_oaStationDataProvider.OACommandService.InsertJobIntoJobList(_oaJobListId, elementIdentity.ID))
			{
				SLBTracer.Text(SLBTraceLevelProvider.Err(), "Can't insert job {0}!", elementIdentity.ID);
				return false;
			}

			return true;
		}

		/// <summary>
		/// This passes the array to SetJobArrayOfJobList, whereas InsertJobArray uses
		/// InsertJobArrayIntoJobList. Only null is rejected, and an empty array is passed on.
		/// </summary>
		public bool SetJobArray(uint[] jobArray)
		{
			if (jobArray == null)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid job array!");
				return false;
			}

			if (_oaStationDataProvider?.OACommandService == null)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access OACommandService!");
				return false;
			}

			if (!_oaStationDataProvider.OACommandService.SetJobArrayOfJobList(_oaJobListId, jobArray))
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't insert job array!");
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Inserts new jobs into a job list
		/// </summary>
		/// <param name="jobArray">Symbol IDs</param>
		/// <returns>True on success, false otherwise</returns>
		public bool InsertJobArray(uint[] jobArray)
		{
			// Only null is rejected here, and an empty array still goes to the service.
			if (jobArray == null)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid job array!");
				return false;
			}

			if (_oaStationDataProvider?.OACommandService == null)
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access OACommandService!");
				return false;
			}

			if (!_oaStationDataProvider.OACommandService.InsertJobArrayIntoJobList(_oaJobListId, jobArray))
			{
				SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't insert job array!");
				return false;
			}

			return true;
		}
		
		#endregion

		#endregion
	}
}
