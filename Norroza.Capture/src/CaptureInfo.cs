/*
 * Reads a capture settings INI file into a flat struct of document, device and output-file values
 * through Win32 profile calls, and prints those fields back by reflection. The constructor reuses
 * one 512-character buffer for every string key, emptying it after each read, and reads integers
 * with a default of 0. It then tries every CaptureType name as an INI section, adding each
 * section's Count to Conversions and storing one file name per type in Captures. ToString lists
 * each public field, expanding the dictionary into indented type and file lines.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using Norroza.Interop;

namespace Norroza.Capture
{
    public struct CaptureInfo
    {
        public string Bin;
        public IDictionary<CaptureType, string> Captures;
        public bool Collate;
        public int Copies;
        public int Conversions;
        public string DeviceName;
        public string DocumentName;
        public int Height;
        public int HorizontalResolution;
        public bool Landscape;
        public int Pages;
        public string PaperSizeName;
        public int VerticalResolution;
        public int Width;

        public CaptureInfo(string iniPath)
        {
            // Buffer capacity caps each string value, since GetPrivateProfileString truncates
            // longer values to fit the given size.
            int size = 512;
            StringBuilder buffer = new StringBuilder(size);

            Win32Common.GetPrivateProfileStringA(
                "Document",
                "BinName",
                String.Empty,
                buffer,
                buffer.Capacity,
                iniPath
            );
            this.Bin = buffer.ToString();
            // Emptying the builder here means each later key starts from an empty buffer.
            buffer.Length = 0;

            // A missing key or file yields the 0 default, so Copies reads as 0 rather than 1 when
            // absent.
            this.Copies = Win32Common.GetPrivateProfileInt(
                "Document",
                "Copies",
                0,
                iniPath
            );

            int collate = Win32Common.GetPrivateProfileInt(
                "Document",
                "Collate",
                0,
                iniPath
            );
            // Any nonzero value, for example 1 or 2, sets Collate to true.
            if (collate == 0)
            {
                this.Collate = false;
            }
            else
            {
                this.Collate = true;
            }

            Win32Common.GetPrivateProfileStringA(
                "Device",
                "DeviceName",
                String.Empty,
                buffer,
                buffer.Capacity,
                iniPath
            );
            this.DeviceName = buffer.ToString();
            buffer.Length = 0;

            Win32Common.GetPrivateProfileStringA(
                "Document",
                "Name",
                String.Empty,
                buffer,
                buffer.Capacity,
                iniPath
            );
            this.DocumentName = buffer.ToString();
            buffer.Length = 0;

            this.HorizontalResolution = Win32Common.GetPrivateProfileInt(
                "Document",
                "HorizontalResolution",
                0,
                iniPath
            );
            this.VerticalResolution = Win32Common.GetPrivateProfileInt(
                "Document",
                "VerticalResolution",
                0,
                iniPath
            );

            Win32Common.GetPrivateProfileStringA(
                "Document",
                "PaperSizeName",
                "",
                buffer,
                buffer.Capacity,
                iniPath
            );
            this.PaperSizeName = buffer.ToString();
            buffer.Length = 0;

            int landscape = Win32Common.GetPrivateProfileInt(
                "Document",
                "Orientation",
                0,
                iniPath
            );
            // Only 2 counts as landscape; 1, a missing key (0) or any other value leave Landscape
            // false.
            if (landscape == 2)
            {
                this.Landscape = true;
            }
            else
            {
                this.Landscape = false;
            }

            // PaperWidth and PaperLength are stored exactly as read, with no unit conversion.
            this.Width = Win32Common.GetPrivateProfileInt(
                "Document",
                "PaperWidth",
                0,
                iniPath
            );
            this.Height = Win32Common.GetPrivateProfileInt(
                "Document",
                "PaperLength",
                0,
                iniPath
            );

            this.Pages = Win32Common.GetPrivateProfileInt(
                "Document",
                "Pages",
                0,
                iniPath
            );

            // Captures stays null unless some section has a positive Count, so callers must check
            // for null before using it.
            this.Captures = null;
            this.Conversions = 0;
            // Every enum name, None included, is looked up as a section; for example [PDF] Count=2
            // and [PNG] Count=1 give Conversions 3, and a negative Count lowers the total without
            // adding entries.
            foreach (string key in Enum.GetNames(typeof(CaptureType)))
            {
                int count = Win32Common.GetPrivateProfileInt(
                    key,
                    "Count",
                    0,
                    iniPath
                );
                this.Conversions += count;

                if (count > 0)
                {
                    if (this.Captures == null)
                    {
                        this.Captures = new Dictionary<CaptureType, string>();
                    }

                    for (int j = 0; j < count; j++)
                    {
                        // Parsing cannot fail here because key comes from the enum's own names.
                        CaptureType type = (CaptureType)Enum.Parse(
                            typeof(CaptureType),
                            key,
                            true
                        );

                        // Keys are read as File0, File1 and so on, up to Count minus one.
                        Win32Common.GetPrivateProfileStringA(
                            key,
                            String.Format(
                                "File{0}",
                                j
                            ),
                            String.Empty,
                            buffer,
                            buffer.Capacity,
                            iniPath
                        );

                        // Only the first file per type is kept, so with Count=2, File0 is stored
                        // and File1 is read and dropped while Conversions still counts both.
                        if (!this.Captures.ContainsKey(type))
                        {
                            this.Captures.Add(
                                type,
                                buffer.ToString()
                            );
                        }

                        buffer.Length = 0;
                    }
                }
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // GetFields returns only public instance fields, in an order that reflection does not
            // guarantee.
            foreach (FieldInfo fieldInfo in this.GetType().GetFields())
            {
                sb.Append(fieldInfo.Name);
                sb.Append(": ");

                // Reading through this gives a boxed copy of the struct.
                object obj = fieldInfo.GetValue(this);

                // A null Captures fails this type test and falls to the null branch, printing an
                // empty value.
                if (obj is IDictionary<CaptureType, string>)
                {
                    IDictionary<CaptureType, string> dictionary = obj as IDictionary<CaptureType, string>;

                    foreach (CaptureType key in dictionary.Keys)
                    {
                        // Each entry opens with its own line break after the previous entry's
                        // AppendLine, so entries end up separated by a blank line.
                        sb.AppendLine();
                        sb.Append("  ");
                        sb.Append(key);
                        sb.Append(": ");

                        string fileName = dictionary[key];
                        if (fileName != null)
                        {
                            sb.AppendLine(fileName);
                        }
                        else
                        {
                            sb.AppendLine();
                        }
                    }
                }
                else
                {
                    if (obj != null)
                    {
                        // Convert.ToString formats numbers and booleans using the current culture.
                        sb.AppendLine(Convert.ToString(obj));
                    }
                    else
                    {
                        sb.AppendLine();
                    }
                }
            }

            return sb.ToString();
        }
    }
}
