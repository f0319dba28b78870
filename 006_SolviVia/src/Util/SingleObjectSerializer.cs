/*
 * Saves one object of any type to an XML file together with its assembly and type names, and reads
 * it back without the caller naming the type. Write wraps the object in SerializedSingleObject and
 * registers its runtime type with the serializer. Read parses the file twice: first to learn the
 * stored names, then, after loading that assembly, again with the resolved type so the payload
 * comes back as that type.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;

namespace SolviVia.Util
{
    public class SerializedSingleObject
    {
        public string Assembly;
        public string Fullname;
        public object SerializedObject;

        public SerializedSingleObject() { }

        public void Set(object o)
        {
            SerializedObject = o;

            // Set needs a non-null object, since both names come from its runtime type.
            Assembly = o.GetType().Assembly.FullName;
            Fullname = o.GetType().FullName;
        }
    }

    public class SingleObjectSerializer
    {

        public void Write(string filename, object obj)
        {
            StreamWriter writer = new StreamWriter(filename);
            XmlSerializer serializer;

            SerializedSingleObject ssobj = new SerializedSingleObject();

            ssobj.Set(obj);
            
            serializer = new XmlSerializer(
                 ssobj.GetType(), //represents SerializedSingleObject
                 new Type[] { obj.GetType() } //represents the assembly and object types
                );
            serializer.Serialize(writer, ssobj);
            writer.Close();
        }

        public object Read(string filename)
        {
            StreamReader reader;
            XmlSerializer serializer;

            reader = new StreamReader(filename);

            serializer = new XmlSerializer(typeof(SerializedSingleObject));
            
            SerializedSingleObject ssobj = (SerializedSingleObject)serializer.Deserialize(reader);

            reader.Close();

            // The stored full assembly name must still be loadable when reading, or the second
            // pass cannot resolve the type.
            Assembly assemb = Assembly.Load(ssobj.Assembly);

            // The file is opened again because the first reader was closed after the first pass.
            reader = new StreamReader(filename);

            serializer = new XmlSerializer(
                 typeof(SerializedSingleObject),
                new Type[] { assemb.GetType(ssobj.Fullname) }
             );

            ssobj = (SerializedSingleObject)serializer.Deserialize(reader);

            reader.Close();

            return ssobj.SerializedObject;
        }
    }
}
