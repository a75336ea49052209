/*
 * Detects a text file's encoding and reads the file with it. GetType(string) opens the file and
 * hands the stream to GetType(FileStream), which reads every byte and picks UTF-8, then UTF-16 by
 * byte-order mark, else Encoding.Default. ReadAllText and ReadAllLines open the file twice, once
 * to detect and once to read.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace IISManager
{
    public class EncodingType
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Encoding GetType(string FileNmae)
        {
            FileStream fileStream = new FileStream(FileNmae, FileMode.Open, FileAccess.Read);
            Encoding result = EncodingType.GetType(fileStream);
            fileStream.Close();
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object ReadAllText(string FileName)
        {
            return File.ReadAllText(FileName, EncodingType.GetType(FileName));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string[] ReadAllLines(string FileName)
        {
            return File.ReadAllLines(FileName, EncodingType.GetType(FileName));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Encoding GetType(FileStream fs)
        {
            Encoding result = Encoding.Default;
            BinaryReader binaryReader = new BinaryReader(fs, Encoding.Default);
            checked
            {
                try
                {
                    int num;
                    // Reads the whole file. An empty file gives an empty array, which IsUTF8Bytes
                    // accepts, so the file is reported as UTF-8.
                    int.TryParse(fs.Length.ToString(), out num);
                    byte[] array3 = binaryReader.ReadBytes(num);
                    bool flag;
                    // Pure ASCII also passes IsUTF8Bytes, so such files come back as UTF-8 rather
                    // than Encoding.Default.
                    if (EncodingType.IsUTF8Bytes(array3) || (array3[0] == 239 && array3[1] == 187 && array3[2] == 191))
                    {
                        flag = false;
                    }
                    else
                    {
                        flag = true;
                    }
                    // The UTF-16 marks are checked only after the UTF-8 test fails. FE and FF lead
                    // bytes carry seven and eight leading 1 bits, which IsUTF8Bytes rejects.
                    if (!flag)
                    {
                        result = Encoding.UTF8;
                    }
                    else if (array3[0] == 254 && array3[1] == 255)
                    {
                        result = Encoding.BigEndianUnicode;
                    }
                    else if (array3[0] == 255 && array3[1] == 254)
                    {
                        result = Encoding.Unicode;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including the "byte data error" that IsUTF8Bytes throws for a
                    // truncated sequence, is swallowed and leaves the result at Encoding.Default.
                    ProjectData.SetProjectError(ex);
                    ProjectData.ClearProjectError();
                }
                finally
                {
                    binaryReader.Close();
                }
                return result;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsUTF8Bytes(byte[] data)
        {
            // num counts the bytes still expected in the current sequence, lead byte included; 1
            // means a new character starts.
            int num = 1;
            checked
            {
                for (int i = 0; i < data.Length; i++)
                {
                    byte b = data[i];
                    if (num == 1)
                    {
                        if (b >= 128)
                        {
                            // Counts the lead byte's leading 1 bits: 0xE4 (11100100) gives num 3,
                            // so two continuation bytes must follow. A 10xxxxxx lead leaves num at
                            // 1 and is rejected, as are counts above 6.
                            b = unchecked((byte)(b << 1));
                            while (Convert.ToBoolean(b & 128))
                            {
                                num++;
                                b = unchecked((byte)(b << 1));
                            }
                            if (num == 1 || num > 6)
                            {
                                bool result = false;
                                return result;
                            }
                        }
                    }
                    else
                    {
                        // Each continuation byte must have the form 10xxxxxx.
                        if ((b & 192) != 128)
                        {
                            bool result = false;
                            return result;
                        }
                        num--;
                    }
                }
                // Data that ends mid-sequence throws rather than returning false.
                if (num > 1)
                {
                    throw new Exception("byte data error");
                }
                return true;
            }
        }
    }
}
