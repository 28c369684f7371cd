namespace P2P.Common
{
	using System;
	using System.Collections.Generic;
	using System.Net;
	using System.Net.Sockets;
	using System.Runtime.Serialization;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.IO;

	/// <summary>
	/// Static helpers converting objects to and from BinaryFormatter byte arrays.
	/// </summary>
	public sealed class UtilityHelper
	{
		/// <summary>
		/// Serialize a .Net object to byte array
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static byte[] Serialize(object obj)
		{
			BinaryFormatter bFormatter = new BinaryFormatter();
			// 10 KB is only the initial capacity; the stream grows for larger graphs.
			MemoryStream objectStream = new MemoryStream(1024*10);
			bFormatter.Serialize(objectStream, obj);
			// Rewind first, or Read starts at the end and copies nothing.
			objectStream.Seek(0, System.IO.SeekOrigin.Begin);
			// Length counts the bytes written, so buf matches the serialized size exactly.
			byte[] buf = new byte[objectStream.Length];
			objectStream.Read(buf, 0, buf.Length);
			objectStream.Close();
			return buf;
		}

		/// <summary>
		/// De-serialize a byte array to a .Net object
		/// </summary>
		/// <param name="buffer"></param>
		/// <returns></returns>
		public static object Deserialize(byte [] buffer)
		{
			BinaryFormatter bFormatter = new BinaryFormatter();
			// Set before Deserialize so every type named in the stream passes through the binder.
			bFormatter.Binder = new PacketBinder();
			// Read-only view over the whole buffer; a null buffer throws on Length.
			MemoryStream objectStream = new MemoryStream(buffer, 0, buffer.Length, false);
			object obj = bFormatter.Deserialize(objectStream);
			objectStream.Close();
			return obj;	
		}

		/// <summary>
		/// Restricts deserialization to the packet types of this library
		/// and the framework types they are made of
		/// </summary>
		private sealed class PacketBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// An unresolvable name yields null and is rejected like a disallowed type.
				Type type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
				if (type == null || !IsAllowed(type))
					throw new SerializationException("Type not allowed: " + typeName);
				return type;
			}

			private static bool IsAllowed(Type type)
			{
				// Arrays pass only if their element type does, e.g. byte[] via the primitive rule.
				if (type.IsArray)
					return IsAllowed(type.GetElementType());
				if (type.IsGenericType)
				{
					// List<T> is the only generic allowed, and every type argument must pass too.
					if (type.GetGenericTypeDefinition() != typeof(List<>))
						return false;
					foreach (Type argument in type.GetGenericArguments())
					{
						if (!IsAllowed(argument))
							return false;
					}
					return true;
				}
				// Anything else outside this assembly, the primitives, string and the endpoint
				// types makes BindToType throw.
				return type.Assembly == typeof(UtilityHelper).Assembly
					|| type.IsPrimitive
					|| type == typeof(string)
					|| type == typeof(IPEndPoint)
					|| type == typeof(IPAddress)
					|| type == typeof(AddressFamily);
			}
		}
	}
}
