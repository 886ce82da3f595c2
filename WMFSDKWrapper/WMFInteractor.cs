/*
 * Reads, adds, changes and deletes file-level header attributes of one media file through a
 * metadata editor that the constructor creates and opens. The same editor object is also held as
 * an IWMHeaderInfo3, and every attribute call goes through that reference with stream number 0.
 * Values are turned into typed byte buffers by TranslateAttrib before writing and back into text
 * by ConvertByteArrayToString after reading. Adds, changes and deletes set tagChanged. Dispose
 * flushes only when tagChanged is set, and closes the editor whenever one exists.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Globalization;

namespace WMFSDKWrapper
{
    public class WMFInteractor : IDisposable
    {
        /// <summary>
        /// Owns the opened file; Dispose flushes and closes it.
        /// </summary>
        private IWMMetadataEditor MetadataEditor;
        /// <summary>
        /// The same object as MetadataEditor, cast to the header interface, so both references
        /// point at one open file.
        /// </summary>
        private IWMHeaderInfo3 MetadataEditorHeaderInfo;
        /// <summary>
        /// Changing this through FileName does not reopen the editor, which stays on the file
        /// passed to the constructor.
        /// </summary>
        private String _filename;
        /// <summary>
        /// Set only after a successful add, change or delete, so that Dispose writes changes only
        /// when there is something to write.
        /// </summary>
        private bool tagChanged;

        public WMFInteractor(String filename)
        {
            if (String.IsNullOrEmpty(filename))
            {
                throw new System.ArgumentNullException(filename);
            }

            if (false == System.IO.File.Exists(filename))
            {
                throw new System.IO.FileNotFoundException("A valid filename must be passed in", filename);

            }



            _filename = filename;
            WMFSDKFunctions.WMCreateEditor(out MetadataEditor);
            MetadataEditor.Open(_filename);

            // The cast must come after Open, since the attribute calls below assume an open file.
            MetadataEditorHeaderInfo = (IWMHeaderInfo3)MetadataEditor;

        }

        public String FileName
        {
            get { return _filename; }
            set { _filename = value; }
        }

        public void Dispose()
        {
            if (null != MetadataEditor)
            {
                // The finally block still closes the editor when Flush throws.
                try
                {
                    if (tagChanged)
                        MetadataEditor.Flush();
                }
                finally
                {
                    MetadataEditor.Close();
                }
            }
        }

        /// <summary>
        /// Searches by reading each index in turn and comparing names without regard to case, so
        /// each lookup reads every attribute value. It returns the first match, or -1 when nothing
        /// matches.
        /// </summary>
        private int GetAttributeIndex(String Name)
        {
            int cAttributes;
            String strName;

            cAttributes = this.GetAttributeCount();

            for (int ix = 0; ix < cAttributes; ix++)
            {
                this.GetFieldByIndex(ix, out strName);

                if (0 == String.Compare(strName, Name, true))
                    return ix;
            }

            return -1;
        }


        public int GetAttributeCount()
        {
            System.UInt16 wStreamNum = 0;
            System.UInt16 pcAttributes;

            // Stream 0 counts only file-level attributes, not per-stream ones.
            MetadataEditorHeaderInfo.GetAttributeCount(wStreamNum, out pcAttributes);

            return pcAttributes;
        }

        public string GetAttributeValueByName(string attrName)
        {
            try
            {
                System.UInt16 wStreamNum = 0;
                WMFSDKWrapper.WMT_ATTR_DATATYPE pType;
                byte[] pValue = null;
                System.UInt16 pcbAttribLength = 0;
                String result;

                // The first call passes a null buffer to learn the byte length. The second call
                // fills a buffer of exactly that size.
                MetadataEditorHeaderInfo.GetAttributeByName(ref wStreamNum, attrName, out pType, pValue, ref pcbAttribLength);
                pValue = new byte[pcbAttribLength];
                MetadataEditorHeaderInfo.GetAttributeByName(ref wStreamNum, attrName, out pType, pValue, ref pcbAttribLength);

                result = ConvertByteArrayToString(pValue, pcbAttribLength, pType);
                // Removes the quotes that ConvertByteArrayToString puts around strings, so stored
                // "Rock" comes back as Rock. For strings with a byte-order mark, only the outer
                // quotes are removed and the marker text stays.
                result = result.TrimStart(new char[] { '"', ' ' });
                result = result.TrimEnd(new char[] { '"', ' ' });
                return result;


            }
            catch (Exception)
            {

                // A missing name or any other failure, including a null string from an empty
                // value, gives null instead of an exception.
                return null;
            }
        }



        public String GetFieldByIndex(int index, out String attrName)
        {
            // Indexes above 65535 wrap when cast.
            System.UInt16 wIndex = (UInt16)index;
            System.UInt16 wStreamNum = 0;
            WMFSDKWrapper.WMT_ATTR_DATATYPE pType;
            byte[] pValue = null;
            System.UInt16 pcbLength = 0;
            String strName = null;
            System.UInt16 pcchNameLen = 0;

            try
            {
                // Size query for both the name (in characters) and the value (in bytes), followed
                // by a second call with buffers of those sizes.
                MetadataEditorHeaderInfo.GetAttributeByIndex(wIndex, ref wStreamNum, strName,
                  ref pcchNameLen, out pType, pValue, ref pcbLength);

                strName = new String('\0', pcchNameLen);
                pValue = new byte[pcbLength];
                MetadataEditorHeaderInfo.GetAttributeByIndex(wIndex, ref wStreamNum, strName,
                                                             ref pcchNameLen, out pType,
                                                             pValue, ref pcbLength);

                // The name buffer was created full of NULs, so the unused trailing NULs are
                // removed here.
                attrName = strName.TrimEnd(new char[] { '\0' });

                return ConvertByteArrayToString(pValue, pcbLength, pType);
            }
            catch (Exception e)
            {
                attrName = String.Empty;
                // Failure is reported in the return text, not by an exception, and the empty name
                // then matches no real attribute in GetAttributeIndex.
                return "ERROR: " + e.Message;
            }
        }



        public String GetFieldByIndex(int index)
        {
            String dummy;

            return GetFieldByIndex(index, out dummy);
        }



        public void SetAttributeByName(String pwszAttribName, Object pwszAttribValue)
        {
            System.UInt16 wStreamNum = 0;  // Global attribute
            // The runtime type picks the stored type. Int16 and Int32 both become DWORD, and an
            // unsupported type throws at once.
            WMFSDKWrapper.WMT_ATTR_DATATYPE DataType = new WMFSDKWrapper.WMT_ATTR_DATATYPE();
            String typeName = pwszAttribValue.GetType().FullName;

            if (typeName == "System.String")
                DataType = WMFSDKWrapper.WMT_ATTR_DATATYPE.WMT_TYPE_STRING;
            else if (typeName == "System.Byte[]")
                DataType = WMFSDKWrapper.WMT_ATTR_DATATYPE.WMT_TYPE_BINARY;
            else if (typeName == "System.Boolean")
                DataType = WMFSDKWrapper.WMT_ATTR_DATATYPE.WMT_TYPE_BOOL;
            else if (typeName == "System.Int16")
                DataType = WMFSDKWrapper.WMT_ATTR_DATATYPE.WMT_TYPE_DWORD;
            else if (typeName == "System.Int32")
                DataType = WMFSDKWrapper.WMT_ATTR_DATATYPE.WMT_TYPE_DWORD;
            else if (typeName == "System.Int64")
                DataType = WMFSDKWrapper.WMT_ATTR_DATATYPE.WMT_TYPE_QWORD;
            else if (typeName == "System.Guid")
                DataType = WMFSDKWrapper.WMT_ATTR_DATATYPE.WMT_TYPE_GUID;
            else if (typeName == "System.DateTime")
            {
                // Dates are stored as FILETIME counts in a QWORD, so from here on the value is an
                // Int64.
                pwszAttribValue = ((DateTime)pwszAttribValue).ToFileTime();
                DataType = WMFSDKWrapper.WMT_ATTR_DATATYPE.WMT_TYPE_QWORD;
            }
            else
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Could not Convert Attribute Value of Type {0}", typeName), "pwszAttribValue");

            int nValueLength;
            byte[] pbValue;
            // The value goes through ToString and is parsed back by TranslateAttrib. For example,
            // Int32 -5 makes Convert.ToUInt32 throw OverflowException. Byte[] and Guid reach
            // TranslateAttrib's default branch and throw ArgumentException here.
            if (!this.TranslateAttrib(DataType, pwszAttribValue.ToString(), out pbValue, out nValueLength))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Could not Translate Attribute Value of Type {0}", typeName), "pwszAttribValue");

            if (-1 == GetAttributeIndex(pwszAttribName))
            {
                // Language 0 is passed as the attribute's language index.
                System.UInt16 Language = 0;
                System.UInt16 pwIndex;

                MetadataEditorHeaderInfo.AddAttribute(wStreamNum, pwszAttribName,
                  out pwIndex, DataType, Language, pbValue, (uint)nValueLength);

                tagChanged = true;

            }
            else
            {

                // Compares the current value's text to the new value's text, and skips the write
                // when they are equal so tagChanged stays unchanged. For example, true.ToString()
                // gives "True", which matches a stored BOOL read back as True.
                Object val = GetAttributeValueByName(pwszAttribName);

                if (Object.Equals(val, pwszAttribValue.ToString()))
                    return;

                // The length is cast to UInt16 here, while AddAttribute takes it as uint.
                MetadataEditorHeaderInfo.SetAttribute(wStreamNum, pwszAttribName, DataType, pbValue, (System.UInt16)nValueLength);

                tagChanged = true;
            }
        }



        public void DeleteAttributeByName(String pwszAttribName)
        {
            const System.UInt16 wStreamNum = 0; // Global attribute
            int wIndex;

            wIndex = GetAttributeIndex(pwszAttribName);

            // A missing name is silently ignored.
            if (-1 != wIndex)
            {
                // Deleting shifts the indexes of later attributes, so indexes saved before this
                // call are stale afterwards.
                MetadataEditorHeaderInfo.DeleteAttribute(wStreamNum, (System.UInt16)wIndex);
                tagChanged = true;
            }
        }



        /// <summary>
        /// Packs the text form of a value into the byte layout of the given type and gives its
        /// length in bytes. It returns false only for types with no case here.
        /// </summary>
        private bool TranslateAttrib(WMFSDKWrapper.WMT_ATTR_DATATYPE AttribDataType, String pwszValue, out byte[] pbValue, out int nValueLength)
        {
            switch (AttribDataType)
            {
                case WMT_ATTR_DATATYPE.WMT_TYPE_DWORD:

                    nValueLength = 4;
                    uint[] dw;
                    dw = new uint[1] { System.Convert.ToUInt32(pwszValue) };

                    pbValue = new byte[nValueLength];
                    // BlockCopy copies the integer in the platform's in-memory byte order, so 42
                    // becomes 2A 00 00 00 on little-endian machines.
                    System.Buffer.BlockCopy(dw, 0, pbValue, 0, nValueLength);

                    return true;

                case WMT_ATTR_DATATYPE.WMT_TYPE_WORD:

                    nValueLength = 2;
                    ushort[] w;
                    w = new ushort[1] { System.Convert.ToUInt16(pwszValue) };

                    pbValue = new byte[nValueLength];
                    System.Buffer.BlockCopy(w, 0, pbValue, 0, nValueLength);

                    return true;

                case WMT_ATTR_DATATYPE.WMT_TYPE_QWORD:

                    nValueLength = 8;
                    ulong[] qw;
                    qw = new ulong[1] { System.Convert.ToUInt64(pwszValue) };

                    pbValue = new byte[nValueLength];
                    System.Buffer.BlockCopy(qw, 0, pbValue, 0, nValueLength);

                    return true;

                case WMT_ATTR_DATATYPE.WMT_TYPE_STRING:

                    // Room for UTF-16 characters plus a two-byte NUL terminator. For example,
                    // "abc" takes (3+1)*2 = 8 bytes, and bytes 6 and 7 are zero.
                    nValueLength = (ushort)((pwszValue.Length + 1) * 2);
                    pbValue = new byte[nValueLength];
                    System.Buffer.BlockCopy(pwszValue.ToCharArray(), 0, pbValue, 0, pwszValue.Length * 2);
                    pbValue[nValueLength - 2] = 0;  // Add null termination
                    pbValue[nValueLength - 1] = 0;

                    return true;

                case WMT_ATTR_DATATYPE.WMT_TYPE_BOOL:

                    nValueLength = 4;
                    uint[] dwBool;
                    // Convert.ToBoolean accepts "True" or "False" without regard to case and
                    // throws on other text.
                    dwBool = new uint[1] { System.Convert.ToUInt32(System.Convert.ToBoolean(pwszValue)) };
                    if (dwBool[0] != 0)
                        dwBool[0] = 1;  // According to documentation WMT_TYPE_BOOL value must be 0 or 1

                    pbValue = new byte[nValueLength];
                    System.Buffer.BlockCopy(dwBool, 0, pbValue, 0, nValueLength);

                    return true;

                // Covers BINARY and GUID among others; the message goes to the console and the
                // caller turns false into an exception.
                default:
                    pbValue = null;
                    nValueLength = 0;
                    Console.WriteLine("Unsupported data type.");
                    return false;
            }
        }

        /// <summary>
        /// Builds display text from a raw value. Strings come back wrapped in quotes, and a type
        /// with no case here gives null. The string loops stop at pbValue.Length - 2, not
        /// dwValueLen, so they assume the buffer is exactly the value's size.
        /// </summary>
        public String ConvertByteArrayToString(byte[] pbValue, System.UInt32 dwValueLen, WMFSDKWrapper.WMT_ATTR_DATATYPE AttribDataType)
        {
            string sReturn = null;

            // Since attribute strings are NULL-terminated parse the returned values appropriately based on attribute type. 
            // Don't do any consistency checking.
            switch (AttribDataType)
            {
                case WMT_ATTR_DATATYPE.WMT_TYPE_STRING:
                    // Zero length gives null before pbValue is read.
                    if (dwValueLen == 0)
                        sReturn = null;
                    else if ((255 == pbValue[0]) && (254 == pbValue[1]))
                    {
                        // UTF16-LE with BOM
                        sReturn = "\"UTF-16LE BOM+\"";
                        // Each branch decodes two-byte units after any BOM up to, but not including,
                        // the final two bytes, which hold the NUL terminator.
                        if (4 <= dwValueLen)
                            for (int ix = 2; ix < (pbValue.Length - 2); ix += 2)
                                sReturn += System.Convert.ToString(System.BitConverter.ToChar(pbValue, ix));
                        sReturn += "\"";
                    }
                    else if ((254 == pbValue[0]) && (255 == pbValue[1]))
                    {
                        // UTF16-BE with BOM
                        sReturn = "\"UTF-16BE BOM+\"";
                        // Each character is built high byte first, the reverse of BitConverter's
                        // order on little-endian machines.
                        if (4 <= dwValueLen)
                            for (int ix = 2; ix < (pbValue.Length - 2); ix += 2)
                                sReturn += System.Convert.ToString((char)((pbValue[ix] << 8) | pbValue[ix + 1]));
                        sReturn += "\"";
                    }
                    else
                    {
                        // UTF16-LE without BOM; it's the default for MP/WM player
                        sReturn = "\"";
                        // Example: bytes 48 00 69 00 00 00 are decoded at ix 0 and 2, giving "Hi"
                        // in quotes; the terminator at ix 4 is skipped.
                        if (2 <= dwValueLen)
                            for (int ix = 0; ix < (pbValue.Length - 2); ix += 2)
                                sReturn += System.Convert.ToString(System.BitConverter.ToChar(pbValue, ix));
                        sReturn += "\"";
                    }
                    break;

                case WMT_ATTR_DATATYPE.WMT_TYPE_BINARY:
                    // Binary content is not shown, only its size, for example [16 bytes].
                    sReturn = "[" + dwValueLen.ToString(CultureInfo.InvariantCulture) + " bytes]";
                    break;

                case WMT_ATTR_DATATYPE.WMT_TYPE_BOOL:
                    // Only the first byte is tested; any non-zero byte gives True.
                    if (true == BitConverter.ToBoolean(pbValue, 0))
                        sReturn = "True";
                    else
                        sReturn = "False";
                    break;

                case WMT_ATTR_DATATYPE.WMT_TYPE_DWORD:
                    uint dwReturn;
                    dwReturn = System.BitConverter.ToUInt32(pbValue, 0);
                    sReturn = dwReturn.ToString(CultureInfo.InvariantCulture);
                    break;

                case WMT_ATTR_DATATYPE.WMT_TYPE_QWORD:
                    ulong qwReturn;
                    qwReturn = System.BitConverter.ToUInt64(pbValue, 0);
                    sReturn = qwReturn.ToString(CultureInfo.InvariantCulture);
                    break;

                case WMT_ATTR_DATATYPE.WMT_TYPE_WORD:
                    ushort wReturn;
                    wReturn = System.BitConverter.ToUInt16(pbValue, 0);
                    sReturn = wReturn.ToString(CultureInfo.InvariantCulture);
                    break;

                case WMT_ATTR_DATATYPE.WMT_TYPE_GUID:
                    // Gives hex pairs in stored byte order joined by dashes, such as 01-AB-...,
                    // not the usual braced Guid form.
                    sReturn = System.BitConverter.ToString(pbValue, 0, pbValue.Length);
                    break;
            }

            return sReturn;
        }
    }
}
