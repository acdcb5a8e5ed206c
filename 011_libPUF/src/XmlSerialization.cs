using System;
using System.Collections;
using System.Xml.Serialization;

namespace libPUF
{
	/// <summary>
	/// Hands out XmlSerializers for the PUF classes. A serializer built with a root attribute is
	/// a new generated assembly each time, so every serializer is kept by type and root name and
	/// built only once.
	/// </summary>
	public class XmlSerialization
	{
		private static Hashtable _serializers = new Hashtable();
		private static XmlSerializerNamespaces _namespaces;

		/// <summary>
		/// No namespace declarations: the PUF elements are written without xmlns attributes.
		/// </summary>
		public static XmlSerializerNamespaces Namespaces
		{
			get
			{
				if (_namespaces == null)
				{
					XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
					ns.Add("", "");
					_namespaces = ns;
				}
				return _namespaces;
			}
		}

		public static XmlSerializer getSerializer(Type t)
		{
			return getSerializer(t, (XmlRootAttribute)null);
		}

		public static XmlSerializer getSerializer(Type t, string root)
		{
			return getSerializer(t, new XmlRootAttribute(root));
		}

		public static XmlSerializer getSerializer(Type t, XmlRootAttribute root)
		{
			string key = t.AssemblyQualifiedName + "|" + (root == null ? "" : root.ElementName);
			lock (_serializers.SyncRoot)
			{
				XmlSerializer s = (XmlSerializer)_serializers[key];
				if (s == null)
				{
					s = (root == null) ? new XmlSerializer(t) : new XmlSerializer(t, root);
					_serializers[key] = s;
				}
				return s;
			}
		}
	}
}
