using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Vector.Reusable.UndoFramework.Core;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Vector.Reusable.ModelFramework
{

	/// <summary>
	/// This is a <b>VModel</b>. See VModel for more details.
	/// </summary>
	/// <remarks>
	/// A SerializableModel is the root element of a VModel instance which can be serialized and deserialized.
	/// 
    /// A SerializbaleModel provides the possibility to serialize/deserialize itself using the data contract 
    /// serializer. The serializer allows storing input/output streams in a format using the traditional
    /// XML in/output format including the XML version and Unicode encoding used, i.e. an
    /// 'XML version="1.0" encoding="utf-8"' version and encoding. Streams are stored as <a href="http://msdn.microsoft.com/en-us/library/system.xml.xmlwriter(VS.71).aspx">XmlWriter</a> and deserialized as <a href="http://msdn.microsoft.com/en-us/library/system.xml.xmlreader.aspx">XmlReader</a>.
    /// Read more about the <a href="http://msdn.microsoft.com/en-us/library/ms733901.aspx">DataContractSerializer</a> from mirosoft.
    /// Be aware that <b>all</b> model objects that point into the serializable model tree must be reachable from outside the ModelFramework Assembly.
    /// This is required by the XML serializer, as stated by Microsoft:
	/// <CODE>
	/// The data contract is a formal agreement between a service and a client that abstractly describes the data to be exchanged. 
	/// Informally, a data contract precisely defines, for each parameter or return type, what data is serialized (turned into XML) in order to be exchanged. 
	/// DataContractSerializer has an easier way to make types serializable (simply add DataContractAttribute to the type and DataMemberAttribute to members you want to serialize) and does not require your members to be public.
	/// 
	/// Because many types can participate in a data contract, you should provide the serializer with a list of.net classes that represent types in the data contract. 
	/// If you do not do so, the serializer will enumerate all types referenced by types you passed to it. 
	/// You provide the type list to the serializer constructor as shown: 
	/// </CODE>
	/// new DataContractSerializer(typeof(MyModel), assemblyContainingModel.GetTypes().Where(model => !model.IsGenericType && model.GetInterface("IMasterObject") != null), int.MaxValue, false, true, null);
	/// and the serialisation call looks like:
	/// model.WriteAsDataContract<MyModel>(stream, Assembly.GetExecutingAssembly(), string.Empty);
	/// 
	/// To enable versioning and converting models (writing and reading models), the SerializableModel uses converters (ConvertVersionBase)
	/// which convert the stored data from one file format version into the next one.
	/// 
	/// Implement the GetVersionConverterForVersion method to provide the converter for each version
	/// that is not just: MajorVersion.MinorVersion = 1.0, 1.1, 1.2, ...
	/// </remarks>
	[DataContract(Name = "_SM")]
	internal abstract class SerializableModel : Model
	{
		/// <summary>
		/// Types must implement one of these two interfaces, matched by simple name, to be passed
		/// to the serializer as known types.
		/// </summary>
		const string MASTER_OBJECT_INTERFACE_NAME = "IMasterObject";
		const string MASTER_OBJECT_CONTAINER_INTERFACE_NAME = "IMasterObjectContainer";
		/// <summary>
		/// Set only while ReadFromDataContract holds the type-wide lock, so code running during
		/// deserialization can reach the model that owns the converters; null at all other times.
		/// </summary>
		internal static SerializableModel sSerializableModelHoldingConverters = null;
		/// <summary>
		/// Non-null only between StartCollectingDeSerializedModelObjects and
		/// FinishCollectingDeSerializedModelObjects, so objects are recorded only while an old file
		/// is being upgraded.
		/// </summary>
		private List<ModelObject> mDeSerializedModelObjects;
		/// <summary>
		/// Makes sure: All versions starting this version number are considered a modification to this attribute
		/// </summary>
		[DataMember(Name = "FileFormatVersion")]
		private int mVersion;
		
		/// <summary>
		/// Derived classes have to specify the latest version of their file format. This is embedded in the data and will then be compared
		/// with the GetVersionConverterForVersion method to determine if file format conversion is requried.
		/// </summary>
		protected abstract int CurrentVersion
		{
			get;
		}

		/// <summary>
		/// This method is required to get the converter that takes care of model conversion from version 'version' into the next version.
		/// </summary>
		/// <param name="version"></param>
		/// <returns></returns>
		protected abstract IConvertVersion GetVersionConverterForVersion(int version);

		private readonly Dictionary<int, IConvertVersion> mDictVersionConverters = new Dictionary<int, IConvertVersion>();
		
		/// <summary>
		/// Creator.
		/// Remember to call the base constructor.
		/// </summary>
		protected SerializableModel() : base()
		{
			// A freshly built model always carries the latest version, so writing it stamps the
			// current format number into the file.
			mVersion = CurrentVersion;
		}

		/// <summary>
		/// If user has written removal code to remove Master Objects as part of the change processing in OnModelChanged, the callback to resolve dependencies will destroy persistent information.
		/// This special OnDeserialization callback is implemented to init ModelObjectSets which were present in the Deserialized model and are empty thereafter due to automated removal in OnModelChanged.
		/// </summary>
		/// <param name="context"></param>
		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			this.Initialize();
		}

		/// <summary>
		/// Enables collection of model objects during deserialization into mDeSerializedModelObjects.
		/// FinishCollectingDeSerializedModelObjects has to be called to stop recording.
		/// The recording over such a time frame needs to happen due to transient data structures which exist in the ModelFramework.
		/// </summary>
		private void StartCollectingDeSerializedModelObjects()
		{
			mDeSerializedModelObjects = new List<ModelObject>();
		}
		
		/// <summary>
		/// Disables collection of model objects during deserialization into mDeSerializedModelObjects
		/// and forgets the converters used, as every load does at its end, failed or not.
		/// </summary>
		private void FinishCollectingDeSerializedModelObjects()
		{
			mDeSerializedModelObjects = null;
			// Clearing the cache lets the next load ask GetVersionConverterForVersion again.
			mDictVersionConverters.Clear();
		}
		
		/// <summary>
		/// Adds an object to the model objects collected during deserialization.
		/// </summary>
		/// <param name="modelObject"></param>
		internal void StoreDeSerializedModelObject(ModelObject modelObject)
		{
			// Outside a conversion window the list is null and objects are not recorded.
			if(mDeSerializedModelObjects != null)
			{ mDeSerializedModelObjects.Add(modelObject); }
		}
		
		/// <summary>
		/// This function calls the third stage of the version converter:
		/// PerformPostProcessingAfterDeSerialization
		/// for all converters converting the given model.
		/// PerformPostProcessingAfterDeSerialization
		/// has to be called after the deserialization is complete.
		/// </summary>
		private void CallConvertersForDeSerializedModelObjects()
		{
			if(mDictVersionConverters == null)
			{ return; }
			if(mDeSerializedModelObjects == null)
			{ return; }
			foreach(ModelObject modelObject in mDeSerializedModelObjects)
			{
				// Every converter used in the chain gets every recorded object, so with converters
				// for 3 and 4 and ten objects there are twenty calls.
				foreach(ConvertVersionBase convertVersion in mDictVersionConverters.Values)
				{
					// A version can map to a null converter when it needs no conversion; those
					// entries are skipped.
					if(convertVersion != null)
					{
						convertVersion.PerformPostProcessingAfterDeSerialization(modelObject);
					}
				}
			}
		}
		
		/// <summary>
		/// Gets a converter from x to x+1. The result is remembered until the end of the deserialization process.
		/// </summary>
		/// <param name="version"></param>
		/// <returns></returns>
		private IConvertVersion InternalGetVersionConverterForVersion(int version)
		{
			// Cached per version, so the abstract factory runs at most once per version until the
			// cache is cleared after a load.
			if(!mDictVersionConverters.ContainsKey(version))
			{
				mDictVersionConverters[version] = GetVersionConverterForVersion(version);
			}
			return mDictVersionConverters[version];
		}
		
		/// <summary>
		/// Returns all types of the given assembly which inherit from IMasterObject.
		/// </summary>
		/// <param name="assemblyContainingModel"></param>
		/// <returns></returns>
		private static IEnumerable<Type> GetModelObjectTypesOfAssembly(Assembly assemblyContainingModel, string namespaceRoot)
		{
			// Generic types are excluded, and the namespace prefix limits known types to the
			// model's own namespace tree; the list is materialized so the reflection scan runs
			// once.
			return assemblyContainingModel.GetTypes().Where(type => !type.IsGenericType).Where(type => type.GetInterface(MASTER_OBJECT_INTERFACE_NAME) != null || type.GetInterface(MASTER_OBJECT_CONTAINER_INTERFACE_NAME) != null).Where(type => type.Namespace != null && type.Namespace.StartsWith(namespaceRoot)).ToList();
		}

		/// <summary>
		/// Writes the model as a data contract to the stream.
		/// The stream type <a href="http://msdn.microsoft.com/en-us/library/system.xml.xmlwriter(VS.71).aspx">XmlWriter</a>.
		/// Be aware that <b>all</b> model objects reachable from the model root must be reachable outside the ModelFramework
		/// due to known type serializing constraints set by the XmlSerializer.
		/// Currently <i>already written objects</i> within the input stream are not overwritten. User must care for clearing the apropriate something.
		/// </summary>
		/// <param name="stream">XmlWriter to write to wrapping a file stream</param>
		/// <param name="assemblyContainingModel">Assembly containing the model which has to be written out</param>
		/// <returns>True on success</returns>
		public bool WriteAsDataContract<T_Model>(Stream stream, Assembly assemblyContainingModel, string fileName) // do not use root, use explicit type to handle derived types correctly.
		{
			Type type = typeof(T_Model);
			// The namespace of T_Model, not of the runtime type, picks the known types, so derived
			// models in other namespaces must be given explicitly as T_Model.
			string namespaceRoot = type.Namespace;
			IEnumerable<Type> knownSerializableTypes = GetModelObjectTypesOfAssembly(assemblyContainingModel, namespaceRoot);
			XmlWriter writer = null;
			try{
				using (writer = XmlWriter.Create(stream, new XmlWriterSettings{Indent = true}))
				{
					// Arguments: no object-count limit, no ignoring of extension data, and object
					// references preserved so shared objects and cycles round-trip.
					DataContractSerializer dcs = new DataContractSerializer(type, knownSerializableTypes, int.MaxValue, false, true, null);
					dcs.WriteObject(writer, this);
					writer.Close();
				}
			}
			catch (Exception e)
			{
				Trace.TraceWarning(e.Message); 
				// Failures are only traced; the caller sees false and the stream may hold a
				// partial document.
				return false;
			}
			finally{
				if(writer != null)
				{ writer.Close(); }
			}
			return true;
		}
		
		/// <summary>
		/// Returns a string containing the serialized model
		/// </summary>
		/// <param name="assemblyContainingModel"></param>
		/// <returns></returns>
		public string WriteAsDataContract<T_Model>(Assembly assemblyContainingModel)
		{
			MemoryStream stream = new MemoryStream();
			try{
				// Known types come from the given assembly.
				WriteAsDataContract<T_Model>(stream, assemblyContainingModel, string.Empty);
				string result = System.Text.Encoding.UTF8.GetString(stream.ToArray());
				stream.Close();
				return result;
			}
			finally{
				if(stream != null)
				{ stream.Dispose(); }
			}
		}
		
		/// <summary>
		/// Clones the model by serializing and deserializing it into a new object.
		/// </summary>
		/// <typeparam name="T_Model"></typeparam>
		/// <param name="assemblyContainingModel"></param>
		/// <returns>The clone, or null when writing or reading fails.</returns>
		public T_Model CloneModel<T_Model>(Assembly assemblyContainingModel) where T_Model : SerializableModel, new()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				bool written = WriteAsDataContract<T_Model>(stream, assemblyContainingModel, string.Empty);
				// The stream is left at its end after writing; ReadFromDataContract seeks to the
				// start itself, so no rewind is needed here.
				T_Model clone = new T_Model();
				bool read = written && clone.ReadFromDataContract<T_Model>(stream, assemblyContainingModel);
				stream.Close();
				return read ? clone : null;
			}
		}

		/// <summary>
		/// Returns the file format version or -1 if an error occured or no version was found.
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		private int GetFileFormatVersionFromStream(Stream stream)
		{
			// The whole stream is parsed to find the version, so it must be seekable and is
			// rewound before each successful return.
			stream.Seek(0, SeekOrigin.Begin);
			StreamReader sr = new StreamReader(stream);
			XDocument xdoc;
			try
			{
				xdoc = XDocument.Load(sr);
			}
			catch (XmlException e)
			{
				Trace.TraceWarning(e.Message); 
				// Unparseable XML yields -1 without rewinding the stream.
				return -1;
			}
			XElement el = xdoc.Root;
			if(el != null){
				// The element name and namespace must match the DataMember name on mVersion and
				// the data contract namespace of this assembly.
				XElement element = el.Element(XName.Get("FileFormatVersion", "http://schemas.datacontract.org/2004/07/Vector.Reusable.ModelFramework"));
				// A missing version element yields -1, which is lower than any current version, so
				// the whole converter chain runs from -1 on the rewound stream.
				if(element == null)
				{
					stream.Seek(0, SeekOrigin.Begin);
					return -1;
				}
				int value;
				if(int.TryParse(element.Value, out value))
				{
					stream.Seek(0, SeekOrigin.Begin);
					return value;
				}
			}
			stream.Seek(0, SeekOrigin.Begin);
			return -1;
		}
		
		/// <summary>
		/// Reads the model from a content or input stream given in the first parameter.
		/// The stream type <a href="http://msdn.microsoft.com/en-us/library/system.xml.xmlreader.aspx">XmlReader</a>.
		/// Be aware that <b>all</b> model objects reachable from the model root must be reachable outside the ModelFramework
		/// due to known type serializing constraints set by the XmlSerializer.
		/// </summary>
		/// <param name="content">XmlReader that is reading from file stream</param>
		/// <param name="assemblyContainingModel">Assembly containing the model the read data is describing</param>
		/// <remarks>Overwrites existing objects in the target SerializableModel, i.e. the addressed stream's data identified by the root object id is deserialized into the target that the function is called upon.</remarks>
		/// <returns>True on success</returns>
		public bool ReadFromDataContract<T_Model>(string content, Assembly assemblyContainingModel) where T_Model : SerializableModel
		{
			return ReadFromDataContract<T_Model>(content, assemblyContainingModel, null);
		}

		/// <summary>
		/// Reads the model from a content or input stream given in the first parameter.
		/// The stream type <a href="http://msdn.microsoft.com/en-us/library/system.xml.xmlreader.aspx">XmlReader</a>.
		/// Be aware that <b>all</b> model objects reachable from the model root must be reachable outside the ModelFramework
		/// due to known type serializing constraints set by the XmlSerializer.
		/// </summary>
		/// <param name="content">XmlReader that is reading from file stream</param>
		/// <param name="assemblyContainingModel">Assembly containing the model the read data is describing</param>
		/// <remarks>Overwrites existing objects in the target SerializableModel, i.e. the addressed stream's data identified by the root object id is deserialized into the target that the function is called upon.</remarks>
		/// <returns>True on success</returns>
		public bool ReadFromDataContract<T_Model>(string content, Assembly assemblyContainingModel, string fileName) where T_Model : SerializableModel
		{
			byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(content);
			using (MemoryStream stream = new MemoryStream(inputByteArray))
			{
				return ReadFromDataContract<T_Model>(stream, assemblyContainingModel, fileName);
			}
		}
		
		/// <summary>
		/// Reads the model from a content or input stream given in the first parameter.
		/// The stream type <a href="http://msdn.microsoft.com/en-us/library/system.xml.xmlreader.aspx">XmlReader</a>.
		/// Be aware that <b>all</b> model objects reachable from the model root must be reachable outside the ModelFramework
		/// due to known type serializing constraints set by the XmlSerializer.
		/// </summary>
		/// <param name="unconvertedStream">Content or input stream in text format that is reading from file</param>
		/// <param name="assemblyContainingModel">Assembly containing the model the read data is describing</param>
		/// <remarks>Overwrites existing objects in the target SerializableModel, i.e. the addressed stream's data identified by the root object id is deserialized into the target that the function is called upon.</remarks>
		/// <returns>True on success</returns>
		public bool ReadFromDataContract<T_Model>(Stream unconvertedStream, Assembly assemblyContainingModel) where T_Model : SerializableModel
		{
			return ReadFromDataContract<T_Model>(unconvertedStream, assemblyContainingModel, null);
		}
		
		/// <summary>
		/// Reads the model from a content or input stream given in the first parameter.
		/// The stream type <a href="http://msdn.microsoft.com/en-us/library/system.xml.xmlreader.aspx">XmlReader</a>.
		/// Be aware that <b>all</b> model objects reachable from the model root must be reachable outside the ModelFramework
		/// due to known type serializing constraints set by the XmlSerializer.
		/// </summary>
		/// <param name="unconvertedStream">Content or input stream in text format that is reading from file</param>
		/// <param name="assemblyContainingModel">Assembly containing the model the read data is describing</param>
		/// <remarks>Overwrites existing objects in the target SerializableModel, i.e. the addressed stream's data identified by the root object id is deserialized into the target that the function is called upon.</remarks>
		/// <returns>True on success</returns>
		public bool ReadFromDataContract<T_Model>(Stream unconvertedStream, Assembly assemblyContainingModel, string fileName) where T_Model : SerializableModel
		{
			Stream stream;
			int fileFormatVersion = GetFileFormatVersionFromStream(unconvertedStream);
			// Older files are upgraded one version at a time; newer files are refused; equal
			// versions are read as they are.
			if(fileFormatVersion < CurrentVersion)
			{
				StartCollectingDeSerializedModelObjects();
				FileStream fileStream = unconvertedStream as FileStream;
				if(fileStream != null)
				{
					try{
						// The backup is written next to the source file before any conversion and
						// replaces an existing backup; a failed copy does not stop loading.
						File.Copy(fileStream.Name, string.Format("{0}.bak", fileStream.Name), true);
					}
					catch (Exception)
					{
						//Ignore failure
					}
				}
				Stream nextInputStream = unconvertedStream;
				Stream convertedStream = unconvertedStream;
				// Example: file version 2 with CurrentVersion 5 runs converters 2, 3 and 4, each
				// reading the previous converter's output.
				for(int version = fileFormatVersion; version < CurrentVersion; version++)
				{
					IConvertVersion converter = InternalGetVersionConverterForVersion(version);
					// A missing converter leaves the previous stream to go on to the next step
					// unchanged.
					if(converter == null)
					{ continue; }
					string errors;
					bool result = converter.Convert(nextInputStream, out convertedStream, out errors, fileName);
					if(result == false)
					{
						try{
							if(nextInputStream != null)
							{ nextInputStream.Close(); }
							if(convertedStream != null)
							{ convertedStream.Close(); }
						}
						catch (Exception e)
						{
							Trace.TraceWarning(e.Message); 
						}
						
						FinishCollectingDeSerializedModelObjects();
						return false;
					}
					nextInputStream = convertedStream;
				}
				stream = convertedStream;
			}
			else if(fileFormatVersion > CurrentVersion)
			{
				// A file from a newer format is rejected before anything is deserialized.
				return false;
			}
			else
			{
				stream = unconvertedStream;
			}

			stream.Seek(0, SeekOrigin.Begin);
			Type type = typeof(T_Model);

			string namespaceRoot = type.Namespace;
			IEnumerable<Type> knownSerializableTypes = GetModelObjectTypesOfAssembly(assemblyContainingModel, namespaceRoot);
			XmlDictionaryReader reader = null;
			T_Model model;
			//static property is owned by this object until deserialization is complete. The static property will be reset after deserialization
            Monitor.Enter(typeof(SerializableModel));
            sSerializableModelHoldingConverters = this;
            try
            {
				// Quotas are raised so large models are not rejected by the reader's default
				// limits.
				XmlDictionaryReaderQuotas quotas = new XmlDictionaryReaderQuotas { MaxStringContentLength = int.MaxValue, MaxDepth = int.MaxValue };
				reader = XmlDictionaryReader.CreateTextReader(stream, quotas);
				DataContractSerializer dcs = new DataContractSerializer(type, knownSerializableTypes, int.MaxValue, false, true, null);
				// The serializer builds a separate model instance; its root is moved into this
				// object below.
				model = (T_Model) dcs.ReadObject(reader, true);
            }
            catch (Exception e)
            {
				Trace.TraceWarning(e.Message); 
				FinishCollectingDeSerializedModelObjects();
                return false;
            }
  			finally{
				if(reader != null)
				{ reader.Close(); }
				// The read stream and the original input are always closed, even on failure, so
				// callers must not reuse the stream they passed in.
				stream.Close();
				if(unconvertedStream != null)
				{ unconvertedStream.Close(); }
				sSerializableModelHoldingConverters = null;
				Monitor.Exit(typeof(SerializableModel));
			}
			if(model == null)
			{
				FinishCollectingDeSerializedModelObjects();
				return false;
			}
			
			// Order matters: the root is adopted first, then converters post-process the recorded
			// objects, then recording stops, then link callbacks are set up on the final object
			// graph.
			InitFromDeserializedModel(model);
			CallConvertersForDeSerializedModelObjects();
			FinishCollectingDeSerializedModelObjects();
			InitLinkDeletedCallbacksOfAllObjectSetsAfterDeserialization();
			TriggerNotifyModelLoaded();
			return true;
		}

		/// <summary>
		/// The traversal of ModelObjects and their ModelObjectSets has to be done after deserialization to avoid the creation of ModelObjectSets
		/// </summary>
		private void InitLinkDeletedCallbacksOfAllObjectSetsAfterDeserialization()
		{
			foreach(var modelObject in GetAllModelObjects())
			{
				foreach(var outgoingSet in modelObject.State.OutgoingSetReferences)
				{
					// this cannot be done using the interface because it is inaccessible from client - hence, we need to cast
					IModelObjectSetInternal outgoingSetInternal = (IModelObjectSetInternal)outgoingSet;
					outgoingSetInternal.InitLinkDeletedCallbacksOfContainedObjectsAfterDeserialization();
				}
			}
		}

		/// <summary>
		/// Takes all non-null container objects (ModelContainer or MasterModelContainer) in the deSerialized model and stores the references in our model.
		/// Furthermore the model is passed as the MasterModel to all deserialized MasterModelContainers accordingly.
		/// This avoids the need for additional overriding of AfterDeserialization().
		/// If there is exactly one ModelObject or ModelObjectContainer the reference is stored automatically, otherwise not.
		/// Furthermore the reference in the old model is set to null since the object should not live in two different models.
		/// Finally if the deSerialized model can be cast to as IDisposable we call Dispose as normal for local variables.
		/// </summary>
		/// <param name="deSerializedModel"></param>
		private void InitFromDeserializedModel(SerializableModel deSerializedModel)
		{
			// filter MasterModelContainers
			Type modelType = this.GetType();
			// Only a field marked with ModelRootAttribute is moved; with zero or several such
			// fields nothing is moved.
			IList<MemberInfo> fields = modelType.FindMembers(MemberTypes.Field, BindingFlags.Instance| BindingFlags.NonPublic | BindingFlags.Public, (m,filterCriteria) => m.GetCustomAttributes(false).OfType<ModelRootAttribute>().Any(), null);
			if(fields.Count == 1)
			{
				FieldInfo field = fields[0] as FieldInfo;
			
				object value = field.GetValue(deSerializedModel);
				if(value != null)
				{
					// set the reference
					field.SetValue(this, value);
					ModelObject modelObject = value as ModelObject;
					((IMasterObject)modelObject).SetMasterContainer(this);
					// The root is detached from the temporary model before disposing it, so
					// disposing does not affect the adopted objects.
					field.SetValue(deSerializedModel, null);
					IDisposable disposableOldModel = deSerializedModel as IDisposable;
					if(disposableOldModel != null)
					{
						disposableOldModel.Dispose();
					}
				}
			}
		}
	}
}
