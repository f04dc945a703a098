/*
 * Converts between objects or strings and streams or byte arrays using plain text in a chosen
 * encoding, BinaryFormatter, XmlSerializer, DataContractSerializer or Json.NET. Serialize and
 * Deserialize choose the format from a SerializationMode, and BeginSerialize/BeginDeserialize run
 * those same methods through delegate BeginInvoke. Most format-specific methods catch exceptions,
 * report them through ExceptionHandler.HandleException and return null, "" or false rather than
 * throwing. Those reports reach subscribers only while ExceptionHandler is attached. The only
 * shared state is the static encodings.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using BRARETEC.Exceptions;

namespace BRARETEC.Serialization
{


	public class Serializer
	{
		/// <summary>
		/// Code page 1252 serves the ANSI mode; it is created once and shared by all instances.
		/// </summary>
		static readonly Encoding ansiEncoding = Encoding.GetEncoding(1252);
		public static readonly Encoding JsonDefaultEncoding = Encoding.UTF8;

		/// <summary>
		/// Each text mode maps to its encoding. Binary, XML, DataContractXML, Json, None and any
		/// other value fall through to Encoding.Default.
		/// </summary>
		public static Encoding ToEncoding(SerializationMode mode)
		{
			switch (mode)
			{
				case SerializationMode.ANSI:
					return ansiEncoding;
				case SerializationMode.ASCII:
					return Encoding.ASCII;
				case SerializationMode.UTF8:
					return Encoding.UTF8;
				case SerializationMode.UTF7:
					return Encoding.UTF7;
				case SerializationMode.UTF32:
					return Encoding.UTF32;
				case SerializationMode.Unicode:
					return Encoding.Unicode;
				case SerializationMode.BigEndianUnicode:
					return Encoding.BigEndianUnicode;
				default:
					return Encoding.Default;
			}
		}

		#region Async Serialize & Deserialize

		public void BeginDeserialize(Stream s, SerializationMode mode, Type xmltype, AsyncCallback callback)
		{
			// Create the delegate
			DeserializeDelegate del = new DeserializeDelegate(this.Deserialize);
			// The info object travels as the async state, so EndDeserialize can find the delegate
			// again and call EndInvoke on it.
			DeserializeInformation info = new DeserializeInformation();
			info.Del = del;
			// Deserialize runs on a thread-pool thread. The callback gets the IAsyncResult, which
			// must then be passed to EndDeserialize to get the object.
			del.BeginInvoke(s, mode, xmltype, callback, info);
		}

		public void BeginSerialize(Stream s, object data, SerializationMode mode, Type xmlType, AsyncCallback callback)
		{
			SerializeDelegate del = new SerializeDelegate(Serialize);
			SerializationInformation info = new SerializationInformation();
			info.Del = del;
			info.Serialized = s;
			// The stream is kept in info so EndSerialize can return it; its position is wherever
			// Serialize left it.
			del.BeginInvoke(s, data, mode, xmlType, callback, info);
		}

		public object EndDeserialize(IAsyncResult result)
		{
			// A null async state returns null. A state of another type makes the cast throw.
			DeserializeInformation info = (DeserializeInformation)result.AsyncState;
			if (info == null)
				return null;
			// EndInvoke returns Deserialize's result and rethrows anything Deserialize let escape.
			return info.Del.EndInvoke(result);
		}

		public Stream EndSerialize(IAsyncResult result)
		{
			SerializationInformation info = (SerializationInformation)result.AsyncState;
			// The void delegate's EndInvoke only waits for completion and rethrows escaped
			// exceptions.
			info.Del.EndInvoke(result);
			return info.Serialized;
		}

		#endregion

		/// <summary>
		/// Text modes return the whole stream as a string, and None returns the stream itself
		/// untouched. xmltype is used only by XML, DataContractXML and Json. Json reads into
		/// xmltype without following type names in the text. Values with no case return null.
		/// </summary>
		public object Deserialize(Stream s, SerializationMode mode, Type xmltype)
		{
			switch (mode)
			{
				case SerializationMode.ANSI:
					return this.DeserializeDataEncoded(s, ansiEncoding);
				case SerializationMode.ASCII:
					return this.DeserializeDataEncoded(s, Encoding.ASCII);
				case SerializationMode.UTF8:
					return this.DeserializeDataEncoded(s, Encoding.UTF8);
				case SerializationMode.UTF7:
					return this.DeserializeDataEncoded(s, Encoding.UTF7);
				case SerializationMode.UTF32:
					return this.DeserializeDataEncoded(s, Encoding.UTF32);
				case SerializationMode.Unicode:
					return this.DeserializeDataEncoded(s, Encoding.Unicode);
				case SerializationMode.BigEndianUnicode:
					return this.DeserializeDataEncoded(s, Encoding.BigEndianUnicode);
				case SerializationMode.Binary:
					return this.DeserializeDataBinary(s);
				case SerializationMode.XML:
					return this.DeserializeDataXML(s, xmltype);
				case SerializationMode.DataContractXML:
					return this.DeserializeDataContractXml(s, xmltype);
				case SerializationMode.Json:
					return this.DeserializeDataJson(s, xmltype, false);
				case SerializationMode.None:
					return s;
			}
			// No Such Serialization Found
			return null;
		}

		public object Deserialize(byte[] data, SerializationMode mode, Type xmltype)
		{
			// A null array throws here, before any format method can catch it.
			MemoryStream s = new MemoryStream(data);
			return this.Deserialize(s, mode, xmltype);
		}

		public object DeserializeDataBinary(Stream s)
		{
			try
			{
				// Reads one object graph from the stream's current position.
				BinaryFormatter bf = new BinaryFormatter();
				return bf.Deserialize(s);
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e, "Deserialize Binary", this);
				return null;
			}
		}

		/// <summary>
		/// The MemoryStream is built outside the try, so a null array throws to the caller instead
		/// of returning null.
		/// </summary>
		public object DeserializeDataBinary(byte[] data)
		{
			MemoryStream s = new MemoryStream(data);
			try
			{
				return this.DeserializeDataBinary(s);
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e, "Deserialize Binary", this);
				return null;
			}
		}

		public object DeserializeDataContractXml(Stream s, Type t)
		{
			// An empty known-types list means only t and the types it declares can be read.
			return this.DeserializeDataContractXml(s, t, new List<Type>());
		}

		public object DeserializeDataContractXml(Stream s, Type t, List<Type> knowtypes)
		{
			try
			{
				DataContractSerializer dcs = new DataContractSerializer(t, knowtypes);
				return dcs.ReadObject(s);
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e, "Deserialize XML", this);
				return null;
			}
		}

		/// <summary>
		/// Here the MemoryStream is inside the try, so a null array is reported and "" is returned.
		/// </summary>
		public string DeserializeDataEncoded(byte[] data, Encoding encoding)
		{
			try
			{
				MemoryStream s = new MemoryStream(data);
				return this.DeserializeDataEncoded(s, encoding);
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e, "Deserialize Encoded", this);
				return "";
			}
		}

		public string DeserializeDataEncoded(Stream s, Encoding encoding)
		{
			try
			{
				string result;
				// Disposing the StreamReader also closes s, so the caller's stream cannot be used
				// after this returns.
				using (StreamReader reader = new StreamReader(s, encoding))
				{
					result = reader.ReadToEnd();
				}
				return result;
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e, "Deserialize Encoded", this);
				// "" is returned both for an empty stream and after a failure, so callers cannot
				// tell the two apart from the result alone.
				return "";
			}
		}

		/// <summary>
		/// This overload has no try, so Json.NET exceptions reach the caller instead of being
		/// reported.
		/// </summary>
		public object DeserializeDataJson(string s, JsonSerializerSettings settings)
		{
			return JsonConvert.DeserializeObject(s, settings);
		}

		public object DeserializeDataJson(Stream s, JsonSerializerSettings settings)
		{
			try
			{
				string data = "";
				// Reads the whole stream as UTF-8 and closes it when the reader is disposed.
				using (StreamReader reader = new StreamReader(s, JsonDefaultEncoding))
				{
					data = reader.ReadToEnd();
				}
				return JsonConvert.DeserializeObject(data, settings);
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e, "Deserialize Json", this);
				return null;
			}
		}

		public object DeserializeDataJson(Stream s, bool advancedSettings = false)
		{
			try
			{
				JsonSerializerSettings settings = null;
				if (advancedSettings)
				{
					// TypeNameHandling.All lets $type entries in the text choose which types are
					// created. The advanced form also resolves $id/$ref references, and Formatting
					// only affects writing.
					settings = new JsonSerializerSettings()
					{
						TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Full,
						TypeNameHandling = Newtonsoft.Json.TypeNameHandling.All,
						Formatting = Newtonsoft.Json.Formatting.Indented,
						ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Serialize,
						PreserveReferencesHandling = Newtonsoft.Json.PreserveReferencesHandling.All,
						NullValueHandling = Newtonsoft.Json.NullValueHandling.Include,
					};
				}
				else
				{
					settings = new JsonSerializerSettings()
					{
						TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple,
						TypeNameHandling = Newtonsoft.Json.TypeNameHandling.All,
						Formatting = Newtonsoft.Json.Formatting.None,
					};
				}

				// The inner overload already catches and reports, so this catch sees only failures
				// while building the settings.
				return this.DeserializeDataJson(s, settings);
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e, "Deserialize Json", this);
				return null;
			}
		}

		public object DeserializeDataJson(Stream s, Type t, JsonSerializerSettings settings)
		{
			try
			{
				string data = "";
				using (StreamReader reader = new StreamReader(s, JsonDefaultEncoding))
				{
					data = reader.ReadToEnd();
				}
				// t fixes the root type; with TypeNameHandling.None set by the callers below,
				// $type entries are not used.
				return JsonConvert.DeserializeObject(data, t, settings);
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e, "Deserialize Json", this);
				return null;
			}
		}

		public object DeserializeDataJson(Stream s, Type t, bool advancedSettings = false)
		{
			try
			{
				JsonSerializerSettings settings = null;
				// t decides what is created: type names in the text are not followed.
				if (advancedSettings)
				{
					// Advanced settings still resolve $id/$ref references written by the advanced
					// SerializeDataJson.
					settings = new JsonSerializerSettings()
					{
						TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Full,
						TypeNameHandling = Newtonsoft.Json.TypeNameHandling.None,
						Formatting = Newtonsoft.Json.Formatting.Indented,
						ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Serialize,
						PreserveReferencesHandling = Newtonsoft.Json.PreserveReferencesHandling.All,
						NullValueHandling = Newtonsoft.Json.NullValueHandling.Include,
					};
				}
				else
				{
					settings = new JsonSerializerSettings()
					{
						TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple,
						TypeNameHandling = Newtonsoft.Json.TypeNameHandling.None,
						Formatting = Newtonsoft.Json.Formatting.None,
					};
				}

				return this.DeserializeDataJson(s, t, settings);
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e, "Deserialize Json", this);
				return null;
			}
		}

		/// <summary>
		///     Deserialize data with XML serialization
		/// </summary>
		/// <param name="s">Stream where data will be deserialized from</param>
		/// <param name="t">Type of data that will be deserialized</param>
		/// <returns>Deserialized data</returns>
		public object DeserializeDataXML(Stream s, Type t)
		{
			try
			{
				XmlSerializer xs = new XmlSerializer(t);
				// Encoding.Default is the system's default code page. The reader is not disposed,
				// so s stays open after return.
				StreamReader reader = new StreamReader(s, Encoding.Default);
				return xs.Deserialize(reader);
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e, "Deserialize XML", this);
				return null;
			}
		}


		public object DeserializeDataXML(byte[] data, Type t)
		{
			try
			{
				MemoryStream s = new MemoryStream(data);
				// Uses Encoding.Default, the same choice as the stream overload without an
				// encoding.
				return this.DeserializeDataXML(s, t, Encoding.Default);
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e, "Deserialize Xml", this);
				return null;
			}
		}

		public object DeserializeDataXML(Stream s, Type t, Encoding encoding)
		{
			try
			{
				XmlSerializer xs = new XmlSerializer(t);
				StreamReader reader = new StreamReader(s, encoding);
				return xs.Deserialize(reader);
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e, "Deserialize XML", this);
				return null;
			}
		}

		public object DeserializeDataXML(byte[] data, Type t, Encoding encoding)
		{
			try
			{
				MemoryStream s = new MemoryStream(data);
				return this.DeserializeDataXML(s, t, encoding);
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e, "Deserialize XML", this);
				return null;
			}
		}

		public object DeserializeDataXML(Stream s, Type t, List<Type> xmlextratypes, Encoding encoding)
		{
			try
			{
				// A null xmlextratypes throws inside the try, so it is reported and null is
				// returned.
				XmlSerializer xs = new XmlSerializer(t, xmlextratypes.ToArray());
				StreamReader reader = new StreamReader(s, encoding);
				return xs.Deserialize(reader);
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e, "Deserialize XML", this);
				return null;
			}
		}

		/// <summary>
		/// Text modes write data.ToString(), so null data throws NullReferenceException outside any
		/// catch. The bool results of the other branches are discarded, so failures are only
		/// reported, not returned. None and values with no case write nothing.
		/// </summary>
		public void Serialize(Stream s, object data, SerializationMode mode, Type xmltype)
		{
			switch (mode)
			{
				case SerializationMode.ANSI:
					this.SerializeDataEncoded(s, ansiEncoding, data.ToString());
					return;
				case SerializationMode.ASCII:
					this.SerializeDataEncoded(s, Encoding.ASCII, data.ToString());
					return;
				case SerializationMode.UTF8:
					this.SerializeDataEncoded(s, Encoding.UTF8, data.ToString());
					return;
				case SerializationMode.UTF7:
					this.SerializeDataEncoded(s, Encoding.UTF7, data.ToString());
					return;
				case SerializationMode.UTF32:
					this.SerializeDataEncoded(s, Encoding.UTF32, data.ToString());
					return;
				case SerializationMode.Unicode:
					this.SerializeDataEncoded(s, Encoding.Unicode, data.ToString());
					return;
				case SerializationMode.BigEndianUnicode:
					this.SerializeDataEncoded(s, Encoding.BigEndianUnicode, data.ToString());
					return;
				case SerializationMode.Binary:
					this.SerializeDataBinary(s, data);
					return;
				case SerializationMode.XML:
					this.SerializeDataXML(s, data, xmltype);
					return;
				case SerializationMode.DataContractXML:
					this.SerializeDataContractXml(s, data, xmltype);
					return;
				case SerializationMode.Json:
					// Json writes with the plain settings: type names in simple assembly form, no
					// indentation.
					this.SerializeDataJson(s, data, false);
					break;
			}
		}

		/// <summary>
		/// Returns true after writing; on failure it reports the error and returns false, and part
		/// of the graph may already be in s.
		/// </summary>
		public bool SerializeDataBinary(Stream s, object data)
		{
			try
			{
				BinaryFormatter bf = new BinaryFormatter();
				bf.Serialize(s, data);
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e, "Serialize Binary", this);
				return false;
			}

			return true;
		}

		public bool SerializeDataContractXml(Stream s, object data, Type t)
		{
			return this.SerializeDataContractXml(s, data, t, new List<Type>());
		}

		public bool SerializeDataContractXml(Stream s, object data, Type t, List<Type> knowtypes)
		{
			try
			{
				// knowtypes adds types beyond t that may appear in the graph.
				DataContractSerializer dcs = new DataContractSerializer(t, knowtypes);
				dcs.WriteObject(s, data);
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e, "Serialize XML", this);
				return false;
			}

			return true;
		}

		public bool SerializeDataEncoded(Stream s, Encoding encoding, string data)
		{
			try
			{
				// leaveOpen is true, so disposing the writer flushes it but leaves s open, unlike
				// the reading methods, which close their stream.
				using (StreamWriter wr = new StreamWriter(s, encoding, 1024, true))
				{
					wr.Write(data);
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e, "Serialize Encoded", this);
				return false;
			}

			return true;
		}

		public bool SerializeDataJson(Stream s, object data, JsonSerializerSettings settings)
		{
			// Writes in UTF-8, the same encoding the JSON reading methods assume.
			return this.SerializeDataJson(s, data, JsonDefaultEncoding, settings);
		}

		public bool SerializeDataJson(Stream s, object data, Encoding encoding, JsonSerializerSettings settings)
		{
			try
			{
				// The JSON is built as a string in memory first, so a serialization failure writes
				// nothing to s.
				string jsonString = JsonConvert.SerializeObject(data, settings);
				using (StreamWriter wr = new StreamWriter(s, encoding, 1024, true))
				{
					wr.Write(jsonString);
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e, "Serialize Json", this);
				return false;
			}

			return true;
		}

		public bool SerializeDataJson(Stream s, object data, bool advancedSettings = false)
		{
			return this.SerializeDataJson(s, data, JsonDefaultEncoding, advancedSettings);
		}

		/// <summary>
		/// Both settings use TypeNameHandling.All, so the output carries $type entries that the
		/// Type-less DeserializeDataJson can use to rebuild the same types. The advanced form adds
		/// full assembly names, indentation and $id/$ref references.
		/// </summary>
		public bool SerializeDataJson(Stream s, object data, Encoding encoding, bool advancedSettings = false)
		{
			try
			{
				JsonSerializerSettings settings = null;
				if (advancedSettings)
				{
					settings = new JsonSerializerSettings()
					{
						TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Full,
						TypeNameHandling = Newtonsoft.Json.TypeNameHandling.All,
						Formatting = Newtonsoft.Json.Formatting.Indented,
						ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Serialize,
						PreserveReferencesHandling = Newtonsoft.Json.PreserveReferencesHandling.All,
						NullValueHandling = Newtonsoft.Json.NullValueHandling.Include,
					};
				}
				else
				{
					settings = new JsonSerializerSettings()
					{
						TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple,
						TypeNameHandling = Newtonsoft.Json.TypeNameHandling.All,
						Formatting = Newtonsoft.Json.Formatting.None,
					};
				}
				// The inner overload catches and reports on its own, so this catch only covers
				// building the settings.
				return this.SerializeDataJson(s, data, encoding, settings);
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e, "Serialize Json", this);
				return false;
			}
		}

		/// <summary>
		///     Serializes Object to XML
		/// </summary>
		/// <param name="s">Stream where object will be serialized to</param>
		/// <param name="data">Data that will be serialized</param>
		/// <param name="t">Type of the object</param>
		public bool SerializeDataXML(Stream s, object data, Type t)
		{
			return this.SerializeDataXML(s, data, t, Encoding.Default);
		}

		public bool SerializeDataXML(Stream s, object data, Type t, Encoding encoding)
		{
			try
			{
				XmlSerializer xs = new XmlSerializer(t);
				// leaveOpen keeps s open, and disposing the writer flushes the XML into s before
				// the method returns true.
				using (StreamWriter wr = new StreamWriter(s, encoding, 1024, true))
				{
					xs.Serialize(wr, data);
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e, "Serialize XML", this);
				return false;
			}

			return true;
		}

		public bool SerializeDataXML(Stream s, object data, Type t, List<Type> xmlextratypes, Encoding encoding)
		{
			try
			{
				// Unlike the overload above, this one never disposes the writer.
				XmlSerializer xs = new XmlSerializer(t, xmlextratypes.ToArray());
				StreamWriter wr = new StreamWriter(s, encoding);
				xs.Serialize(wr, data);
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e, "Serialize XML", this);
				return false;
			}

			return true;
		}
	}
}
