/*
 * Static helpers that turn objects into XML text and back with XmlSerializer, and pull single
 * elements out of XML with XmlDocument. AddUserData chains these helpers: DeserializeObject turns
 * the text into ResponseData, the User array is rebuilt with the new entry first, and
 * SerializeObject writes it back. SerializeObject indents its output through FormatXml unless the
 * serialized stream exceeds 50000 bytes. The two lookup helpers catch every error and return a
 * fixed fallback string instead of throwing.
 */
namespace QUARORO.Sci.Xml
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    public class SolveVik
    {
        /// <summary>
        /// Serializes an object into XML form.
        /// </summary>
        public static string SerializeObject(object obj)
        {
            var xmldoc = new XmlDocument();
            // obj must be non-null; the serializer works from its runtime type.
            var serializer = new XmlSerializer(obj.GetType());

            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, obj);
                // Rewind so Load reads what was just written.
                stream.Position = 0;
                xmldoc.Load(stream);
                // Above 50000 bytes the unindented InnerXml is returned; otherwise FormatXml
                // indents it.
                return stream.Length > 50000 ? xmldoc.InnerXml : FormatXml(xmldoc);
            }
        }

        /// <summary>
        /// Deserialize string (Xml) to object of <see cref="type"/>
        /// </summary>
        /// <param name="inobject">inobject contains xml as string</param>
        /// <param name="type">type is the sublass of <see cref="object"/></param>
        /// <returns>object to cast</returns>
        public static object DeserializeObject(string inobject, Type type)
        {
            // Any failure, including null input, is rethrown as a plain Exception that names the
            // type and carries only the inner message.
            try
            {
                using (var mem = StringToStream(inobject))
                {
                    var serializer = new XmlSerializer(type);
                    return serializer.Deserialize(mem);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to Deserialize xml to type " + type + Environment.NewLine + ex.Message);
            }
        }

        public static string GetNodeValue(string xml, string tagname)
        {
            try
            {
                var xmldoc = new XmlDocument();
                // External resources named in the input are not resolved.
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(xml);
                // Reads the first element with that name anywhere in the document, e.g. Irn in
                // <Item><Irn>42</Irn></Item> gives 42.
                return xmldoc.GetElementsByTagName(tagname)[0].InnerText;
            }
            catch
            {
                // Bad XML or no match, where [0] is null so InnerText throws, yields the literal
                // None.
                return "None";
            }
        }

        public static string GetNode(string xml, string tagname)
        {
            try
            {
                // Skips parsing when the tag text appears nowhere in the input.
                if (!xml.Contains(tagname))
                {
                    return string.Empty;
                }

                var xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(xml);
                // OuterXml keeps the element's own tags, e.g. <Irn>42</Irn>.
                return xmldoc.GetElementsByTagName(tagname)[0].OuterXml;
            }
            catch
            {
                // Parse errors, or a tag found only as text, give an empty string.
                return string.Empty;
            }
        }

        public static ExceptionData CreateExceptionData(int number, string level, string code, string description, string action)
        {
            // X4 pads to at least four upper-case hex digits: 255 gives 0x00FF, 70000 gives
            // 0x11170.
            return new ExceptionData
            {
                Number = "0x" + number.ToString("X4"),
                Level = "[" + level + "]",
                Code = "[" + code + "]",
                Description = description,
                Action = action
            };
        }

        public static ResponseData NewResponseData(string starttype)
        {
            // Other fields keep their defaults: OperationId 0 and nested parts null.
            return new ResponseData
            {
                Notifications = string.Empty,
                StartType = starttype,
                Sequence = 1
            };
        }

        public static string GetVersionByName(string name, VersionData[] versions)
        {
            if (versions != null)
            {
                foreach (var ver in versions)
                {
                    // Case-sensitive ordinal match; the first hit wins, and a null Name throws.
                    if (ver.Name.Equals(name))
                    {
                        return ver.Version;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Adds a user defined field as element of colllection <see cref="ResponseData.User" /> of type <see cref="UserData" /> to <see cref="ResponseData.User" /> of type <see cref="UserData" />.
        /// </summary>
        /// <param name="response">Holds element</param>
        /// <param name="name">Holds a user-defined string as attribute of type <see cref="UserData.Name" /> to element of type <see cref="UserData" />.</param>
        /// <param name="value">Holds a user-defined string as attribute of type <see cref="UserData.Value" /> to element of type <see cref="UserData" />.</param>
        /// <returns>The response serialized as XML, including the added user field.</returns>
        public static string AddUserData(string response, string name, string value)
        {
            var newobj = (ResponseData)DeserializeObject(response, typeof(ResponseData));

            var oldarr = newobj.User;

            if (oldarr == null)
            {
                newobj.User = new UserData[1];
                newobj.User[0] = new UserData();
            }
            else
            {
                // The new entry goes to index 0 and the old ones shift up: [A,B] becomes
                // [new,A,B].
                newobj.User = new UserData[oldarr.Length + 1];
                newobj.User[0] = new UserData();
                for (var x = 1; x < newobj.User.Length; x++)
                {
                    newobj.User[x] = new UserData();
                    newobj.User[x].Name = oldarr[x - 1].Name;
                    newobj.User[x].Value = oldarr[x - 1].Value;
                }
            }

            newobj.User[0].Name = name;
            newobj.User[0].Value = value;

            // The output layout follows SerializeObject's size rule, not the input's.
            return SerializeObject(newobj);
        }

        private static string FormatXml(XmlDocument xmldoc)
        {
            var sb = new StringBuilder();
            StringWriter sw = null;
            XmlTextWriter xw = null;

            try
            {
                sw = new StringWriter(sb);
                xw = new XmlTextWriter(sw);
                xw.Formatting = Formatting.Indented;
                xmldoc.WriteTo(xw);
            }
            finally
            {
                // Close flushes the writer into sb before sb is read.
                if (xw != null) xw.Close();
            }

            return sb.ToString();
        }

        private static MemoryStream StringToStream(string instring)
        {
            // Null input throws in GetBytes, which DeserializeObject catches and rethrows as its
            // own Exception.
            return new MemoryStream(new UTF8Encoding().GetBytes(instring)) { Position = 0 };
        }
    }
}
