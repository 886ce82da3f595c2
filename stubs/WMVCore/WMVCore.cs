// Stand-in for the metadata editor of the Windows Media Format SDK (WMVCore.dll), which no machine
// here has: only what WMFInteractor calls, handing the reading and writing of the ASF header on to
// TagLibSharp. Attributes are file-level; stream numbers are ignored.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TagLib;
using TagLib.Asf;

namespace WMFSDKWrapper
{
    public enum WMT_ATTR_DATATYPE
    {
        WMT_TYPE_DWORD = 0,
        WMT_TYPE_STRING = 1,
        WMT_TYPE_BINARY = 2,
        WMT_TYPE_BOOL = 3,
        WMT_TYPE_QWORD = 4,
        WMT_TYPE_WORD = 5,
        WMT_TYPE_GUID = 6
    }

    public interface IWMMetadataEditor
    {
        void Open(string pwszFilename);
        void Close();
        void Flush();
    }

    public interface IWMHeaderInfo3
    {
        void GetAttributeCount(ushort wStreamNum, out ushort pcAttributes);
        void GetAttributeByIndex(ushort wIndex, ref ushort pwStreamNum, string pwszName, ref ushort pcchNameLen,
            out WMT_ATTR_DATATYPE pType, byte[] pValue, ref ushort pcbLength);
        void GetAttributeByName(ref ushort pwStreamNum, string pszName, out WMT_ATTR_DATATYPE pType,
            byte[] pValue, ref ushort pcbLength);
        void SetAttribute(ushort wStreamNum, string pszName, WMT_ATTR_DATATYPE Type, byte[] pValue, ushort cbLength);
        void AddAttribute(ushort wStreamNum, string pszName, out ushort pwIndex, WMT_ATTR_DATATYPE Type,
            ushort wLangIndex, byte[] pValue, uint dwLength);
        void DeleteAttribute(ushort wStreamNum, ushort wIndex);
    }

    public static class WMFSDKFunctions
    {
        public static void WMCreateEditor(out IWMMetadataEditor ppEditor)
        {
            ppEditor = new MetadataEditor();
        }
    }

    /// <summary>
    /// The open header: the Content Description fields that are set, then the Extended Content
    /// Description descriptors in file order, each held as a TagLib ContentDescriptor.
    /// </summary>
    class MetadataEditor : IWMMetadataEditor, IWMHeaderInfo3
    {
        static readonly string[] ContentDescriptionNames = { "Title", "Author", "Copyright", "Description", "Rating" };
        // Indexed by WMT_ATTR_DATATYPE.
        static readonly DataType[] DataTypes = { DataType.DWord, DataType.Unicode, DataType.Bytes, DataType.Bool,
            DataType.QWord, DataType.Word, DataType.Guid };

        TagLib.Asf.File file;
        TagLib.Asf.Tag tag;
        List<ContentDescriptor> attributes;

        public void Open(string pwszFilename)
        {
            file = new TagLib.Asf.File(pwszFilename);
            tag = (TagLib.Asf.Tag)file.Tag;
            ContentDescriptionObject description = tag.ContentDescriptionObject;
            string[] values = { description.Title, description.Author, description.Copyright, description.Description, description.Rating };
            attributes = ContentDescriptionNames.Select((name, i) => new ContentDescriptor(name, values[i]))
                .Where(d => !string.IsNullOrEmpty(d.ToString()))
                .Concat(tag.ExtendedContentDescriptionObject).ToList();
        }

        public void Close()
        {
            file.Dispose();
        }

        public void Flush()
        {
            ContentDescriptionObject description = tag.ContentDescriptionObject;
            string[] values = ContentDescriptionNames.Select(name => attributes.Where(d => d.Name == name)
                .Select(d => d.ToString()).FirstOrDefault()).ToArray();
            description.Title = values[0];
            description.Author = values[1];
            description.Copyright = values[2];
            description.Description = values[3];
            description.Rating = values[4];
            ExtendedContentDescriptionObject extended = tag.ExtendedContentDescriptionObject;
            foreach (string name in extended.Select(d => d.Name).Distinct().ToList())
                extended.RemoveDescriptors(name);
            foreach (ContentDescriptor d in attributes.Where(d => !ContentDescriptionNames.Contains(d.Name)))
                extended.AddDescriptor(d);
            file.Save();
        }

        public void GetAttributeCount(ushort wStreamNum, out ushort pcAttributes)
        {
            pcAttributes = (ushort)attributes.Count;
        }

        public unsafe void GetAttributeByIndex(ushort wIndex, ref ushort pwStreamNum, string pwszName, ref ushort pcchNameLen,
            out WMT_ATTR_DATATYPE pType, byte[] pValue, ref ushort pcbLength)
        {
            ContentDescriptor attribute = attributes[wIndex];
            if (pwszName == null)
                pcchNameLen = (ushort)(attribute.Name.Length + 1);
            else
                // The name goes into the caller's own buffer, as the SDK writes through an LPWStr.
                fixed (char* name = pwszName)
                {
                    for (int i = 0; i < attribute.Name.Length; i++)
                        name[i] = attribute.Name[i];
                    name[attribute.Name.Length] = '\0';
                }
            GetValue(attribute, out pType, pValue, ref pcbLength);
        }

        public void GetAttributeByName(ref ushort pwStreamNum, string pszName, out WMT_ATTR_DATATYPE pType,
            byte[] pValue, ref ushort pcbLength)
        {
            // In this stub an unknown name throws KeyNotFoundException. In the SDK the call fails
            // with an error HRESULT, which COM interop raises as a COMException.
            ContentDescriptor attribute = attributes.FirstOrDefault(d => d.Name == pszName);
            if (attribute == null)
                throw new KeyNotFoundException("No attribute named " + pszName);
            GetValue(attribute, out pType, pValue, ref pcbLength);
        }

        public void SetAttribute(ushort wStreamNum, string pszName, WMT_ATTR_DATATYPE Type, byte[] pValue, ushort cbLength)
        {
            ContentDescriptor attribute = ToDescriptor(pszName, Type, pValue, cbLength);
            int index = attributes.FindIndex(d => d.Name == pszName);
            if (index == -1)
                attributes.Add(attribute);
            else
                attributes[index] = attribute;
        }

        /// <summary>
        /// wLangIndex is ignored here. In the SDK it picks the entry in the language list that the
        /// attribute belongs to.
        /// </summary>
        public void AddAttribute(ushort wStreamNum, string pszName, out ushort pwIndex, WMT_ATTR_DATATYPE Type,
            ushort wLangIndex, byte[] pValue, uint dwLength)
        {
            attributes.Add(ToDescriptor(pszName, Type, pValue, (int)dwLength));
            pwIndex = (ushort)(attributes.Count - 1);
        }

        public void DeleteAttribute(ushort wStreamNum, ushort wIndex)
        {
            attributes.RemoveAt(wIndex);
        }

        /// <summary>
        /// A null buffer gets only the value's length in bytes; otherwise the value is copied into it.
        /// </summary>
        static void GetValue(ContentDescriptor attribute, out WMT_ATTR_DATATYPE pType, byte[] pValue, ref ushort pcbLength)
        {
            pType = (WMT_ATTR_DATATYPE)Array.IndexOf(DataTypes, attribute.Type);
            byte[] value;
            switch (attribute.Type)
            {
                case DataType.Unicode: value = Encoding.Unicode.GetBytes(attribute.ToString() + "\0"); break;
                case DataType.Bool: value = BitConverter.GetBytes(attribute.ToBool() ? 1u : 0u); break;
                case DataType.DWord: value = BitConverter.GetBytes(attribute.ToDWord()); break;
                case DataType.QWord: value = BitConverter.GetBytes(attribute.ToQWord()); break;
                case DataType.Word: value = BitConverter.GetBytes(attribute.ToWord()); break;
                default: value = attribute.ToByteVector().Data; break;
            }
            if (pValue != null)
                Buffer.BlockCopy(value, 0, pValue, 0, value.Length);
            pcbLength = (ushort)value.Length;
        }

        static ContentDescriptor ToDescriptor(string name, WMT_ATTR_DATATYPE type, byte[] value, int length)
        {
            switch (type)
            {
                case WMT_ATTR_DATATYPE.WMT_TYPE_STRING:
                    return new ContentDescriptor(name, Encoding.Unicode.GetString(value, 0, length).TrimEnd('\0'));
                case WMT_ATTR_DATATYPE.WMT_TYPE_BOOL: return new ContentDescriptor(name, BitConverter.ToUInt32(value, 0) != 0);
                case WMT_ATTR_DATATYPE.WMT_TYPE_DWORD: return new ContentDescriptor(name, BitConverter.ToUInt32(value, 0));
                case WMT_ATTR_DATATYPE.WMT_TYPE_QWORD: return new ContentDescriptor(name, BitConverter.ToUInt64(value, 0));
                case WMT_ATTR_DATATYPE.WMT_TYPE_WORD: return new ContentDescriptor(name, BitConverter.ToUInt16(value, 0));
                default: return new ContentDescriptor(name, new ByteVector(value, length));
            }
        }
    }
}
