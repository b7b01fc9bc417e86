/*
 * Sends text to a Windows printer through the winspool spooler API. Print opens the named printer,
 * copies DocName into the shared DOCINFOA, and calls PrintData once per copy, with a one-second
 * pause after each. PrintData wraps the text in one spooler document holding one page, writing it
 * as system code page bytes. The printer is closed only after all copies. Private helpers wrap the
 * same spooler calls around a handle held as a long; StartDoc also forces the RAW data type and
 * can redirect output to a file.
 */
using System;

namespace DosPrintingNet
{
    public class CPrinter
    {
        private Microsoft.VisualBasic.Collection m_Images;
        private const string WIN_CPI10_FONT = "Tahoma";
        private const string WIN_CPI12_FONT = "Tahoma";
        private const string WIN_COND_FONT = "Tahoma";
        private const string WIN_DW_FONT = "Tahoma";
        private const string WIN_FONT18_FONT = "Tahoma";
        private const string WIN_FONT15_FONT = "Tahoma";
        private const int WIN_CPI10_FONT_SIZE = 11;
        private const int WIN_CPI12_FONT_SIZE = 10;
        private const int WIN_COND_FONT_SIZE = 8;
        private const int WIN_DW_FONT_SIZE = 24;
        private const int WIN_FONT18_FONT_SIZE = 18;
        private const int WIN_FONT15_FONT_SIZE = 15;
        private const int LANDSCAPE_CPI10_FONT_SIZE = 8;
        private const int LANDSCAPE_CPI12_FONT_SIZE = 7;
        private const int LANDSCAPE_COND_FONT_SIZE = 6;
        private const int LANDSCAPE_FONT18_FONT_SIZE = 13;
        private const int LANDSCAPE_FONT15_FONT_SIZE = 10;
        private const int LANDSCAPE_DW_FONT_SIZE = 18;
        private const int WIN_CPI10_TEXTHEIGHT = 250;
        private const int WIN_CPI12_TEXTHEIGHT = 240;
        private const int WIN_COND_TEXTHEIGHT = 240;
        private const int WIN_DW_TEXTHEIGHT = 600;
        private const int WIN_FONT18_TEXTHEIGHT = 400;
        private const int WIN_FONT15_TEXTHEIGHT = 320;
        private long m_BoxLineRoundOffset;
        private long m_BoxOffset;
        private double m_ScaleUnit;
        private double m_Courier_CPI10Width;
        private double m_Courier_CPI12Width;
        private double m_Courier_CondWidth;
        private double m_Courier_DWWidth;
        private double m_Courier_Font18Width;
        private double m_Courier_Font15Width;
        private Microsoft.VisualBasic.Collection m_CourierFontTextWidthCol;
        private long m_Tahoma_CPI10Height;
        private long m_Tahoma_CPI12Height;
        private long m_Tahoma_CondHeight;
        private long m_Tahoma_DWHeight;
        private long m_Tahoma_Font18Height;
        private long m_Tahoma_Font15Height;
        private int m_CurFontSize;
        private const int MAX_TOTAL_COURIER_FONT_TEXT_WIDTH = 30;
        private bool m_MaintainBoxDims;
        private long m_InitBoxY;
        private long m_MaxX;
        private long m_MaxY;
        private Microsoft.VisualBasic.Collection m_BLH_X;
        private Microsoft.VisualBasic.Collection m_BLH_Y;
        private Microsoft.VisualBasic.Collection m_BLH_Type;
        private Microsoft.VisualBasic.Collection m_BLV_X;
        private Microsoft.VisualBasic.Collection m_BLV_Y;
        private Microsoft.VisualBasic.Collection m_BLV_Type;
        private double m_Multiplier;
        private double m_LineHeightMultiplier;
        private bool m_Landscape;
        private bool m_WinFonts;
        private int m_PrintMode;
        private int m_CurrentPrnStyle;
        private int m_OldPrnStyle;
        private bool m_FontOnDataField;
        private long m_PrnHandle;
        private long m_JobID;
        private long m_PageNo;
        private long m_LineNo;
        private long m_PrintStartPageNoFrom;
        private bool m_Working;
        private string m_SpoolFile;
        private string m_SpoolStr;
        private bool m_Spooling;
        private bool m_SpoolError;
        private bool m_Export;
        private string m_Exportstr;
        private string m_FileName;
        private int m_ExportType;
        private string m_Password;
        private string m_EMailHeader;
        private string m_EMailFooter;
        private bool m_GraphicsUsed;
        private Microsoft.VisualBasic.Collection m_FontNames;
        private Microsoft.VisualBasic.Collection m_ForeColors;
        private bool m_DataFontUsed;
        private const string BG_COLOR = "#FFFFF3";
        private const string TEXT_COLOR = "#FF000000";
        private long m_InitY;
        private long m_InitX;
        private PrintingEventHandler PrintingEvent;
        private PrintErrorEventHandler PrintErrorEvent;
        private PrintErrorWithMsgEventHandler PrintErrorWithMsgEvent;
        /// <summary>
        /// Shared by StartDoc and Print, which each overwrite all three fields before use, so a
        /// value from an earlier call never leaks into the next document. Dispose swaps in a fresh
        /// instance.
        /// </summary>
        private DOCINFOA di;
        /// <summary>
        /// Copied into di.pDocName by Print, so it is the document name the spooler shows for each
        /// job; null passes a null name pointer.
        /// </summary>
        public string DocName;
        /// <summary>
        /// How many separate print jobs Print sends for one call. Any value of 1 or less, including
        /// 0 or a negative number, still prints once because of Print's else branch.
        /// </summary>
        public short Copies;
        public bool IsLandscape;

        /// <summary>
        /// The ANSI entry point. On success hPrinter receives a handle that must later be passed to
        /// ClosePrinter. SetLastError lets a caller read the failure reason with
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern bool OpenPrinter([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string szPrinter, ref IntPtr hPrinter, IntPtr pd);

        [System.Runtime.InteropServices.DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        /// <summary>
        /// Level 1 means the structure is read as DOC_INFO_1: document name, output file, data
        /// type. LPStruct marshals the class as a pointer to that structure.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern bool StartDocPrinter(IntPtr hPrinter, int level, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStruct)] DOCINFOA di);

        [System.Runtime.InteropServices.DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern bool EndDocPrinter(IntPtr hPrinter);

        [System.Runtime.InteropServices.DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern bool StartPagePrinter(IntPtr hPrinter);

        [System.Runtime.InteropServices.DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern bool EndPagePrinter(IntPtr hPrinter);

        /// <summary>
        /// String overload; the shown code calls only the byte[] overload below, where dwCount is
        /// exactly the array length.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern bool WritePrinter(IntPtr hPrinter, string pBytes, int dwCount, ref int dwWritten);

        [System.Runtime.InteropServices.DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern bool WritePrinter(IntPtr hPrinter, byte[] pBytes, int dwCount, ref int dwWritten);

        /// <summary>
        /// Sequential layout maps the three string fields, in this order, onto DOC_INFO_1A, so
        /// reordering or adding fields would misplace the values StartDocPrinter reads.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        public class DOCINFOA
        {
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string pDocName;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string pOutputFile;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string pDataType;
        }

        public delegate void PrintErrorEventHandler();
        public delegate void PrintErrorWithMsgEventHandler();
        /// <summary>
        /// Page and line numbers are passed as long, matching the m_PageNo and m_LineNo fields.
        /// </summary>
        public delegate void PrintingEventHandler(long PageNo, long LineNo);

        /// <summary>
        /// Copies starts at 1, so a Print call without further setup sends a single job.
        /// </summary>
        public CPrinter()
        {
            di = new DOCINFOA();
            Copies = 1;
            IsLandscape = false;
        }

        public event PrintingEventHandler Printing
        {
            add { PrintingEvent += value; }
            remove { PrintingEvent -= value; }
        }

        public event PrintErrorEventHandler PrintError
        {
            add { PrintErrorEvent += value; }
            remove { PrintErrorEvent -= value; }
        }

        public event PrintErrorWithMsgEventHandler PrintErrorWithMsg
        {
            add { PrintErrorWithMsgEvent += value; }
            remove { PrintErrorWithMsgEvent -= value; }
        }

        /// <summary>
        /// Resets only the document settings back to their constructor values so the next Print
        /// starts fresh. It opens and closes no printer handle, since Print closes its own.
        /// </summary>
        public void Dispose()
        {
            di = new DOCINFOA();
            DocName = null;
            Copies = 1;
        }

        /// <summary>
        /// Returns the printer handle widened to a long, or 0 when OpenPrinter fails. Callers
        /// therefore treat 0 as "no printer".
        /// </summary>
        private long GetPrinterHandle(string p_WinName)
        {
            var s = p_WinName;
            long p_hPrinter = 0L;
            IntPtr hPrinter = (IntPtr)p_hPrinter;
            var ret = OpenPrinter(s, ref hPrinter, IntPtr.Zero);
            p_hPrinter = (long)hPrinter;
            // VB-style truth value: true becomes -1 and false 0. For example, a failed open gives
            // 0 here, and the handle is then forced to 0 even if OpenPrinter wrote something into
            // it.
            var GetPrinterHandleMod = -(ret ? 1L : 0L);
            if (GetPrinterHandleMod == 0L)
                p_hPrinter = 0L;
            return p_hPrinter;
        }

        /// <summary>
        /// Returns -1 when the spooler accepts the document and 0 otherwise, again in the VB truth
        /// convention. It must follow a successful open and precede StartPage.
        /// </summary>
        private long StartDoc(long p_hPrinter, string p_DocName = "wfs", string p_SpoolFileName = "")
        {
            di.pDocName = p_DocName;
            // A non-empty file name makes the spooler write the job to that file; an empty one
            // leaves pOutputFile null so output goes to the printer's own port.
            if (Microsoft.VisualBasic.CompilerServices.Operators.CompareString(p_SpoolFileName, "", false) != 0)
                di.pOutputFile = p_SpoolFileName;
            else
            {
                di.pOutputFile = null;
            }
            // RAW makes the spooler pass the bytes through unchanged, so the text must already be
            // in a form the printer understands.
            di.pDataType = "RAW";
            return StartDocPrinter((IntPtr)p_hPrinter, 1, di) ? -1L : 0L;
        }

        /// <summary>
        /// This and the three wrappers below ignore the spooler's return value. Expected order is
        /// StartDoc, StartPage, writes, EndPage, EndDoc, then ReleasePrinter.
        /// </summary>
        private void StartPage(long p_hPrinter)
        {
            StartPagePrinter((IntPtr)p_hPrinter);
        }

        private void EndPage(long p_hPrinter)
        {
            EndPagePrinter((IntPtr)p_hPrinter);
        }

        private void EndDoc(long p_hPrinter)
        {
            EndDocPrinter((IntPtr)p_hPrinter);
        }

        private void ReleasePrinter(long p_hPrinter)
        {
            ClosePrinter((IntPtr)p_hPrinter);
        }

        private bool WriteData2Printer(string p_data, long p_hPrinter)
        {
            // The text is converted to the system code page here, and the count is its number of
            // bytes, which may exceed the number of characters.
            byte[] bytes = System.Text.Encoding.Default.GetBytes(p_data ?? "");
            // The written count starts at zero and is filled in by WritePrinter. The checked cast
            // cannot overflow here because the value is 0.
            long WriteDataMod = 0;
            int intWritten = checked((int)WriteDataMod);
            WritePrinter((IntPtr)p_hPrinter, bytes, bytes.Length, ref intWritten);
            WriteDataMod = intWritten;
            // A short write, where fewer bytes were accepted than sent, reports failure. The
            // caller decides whether to retry or abandon the job.
            if (WriteDataMod != bytes.Length)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Produces one complete spooler job per call: document, one page, one write, then closing
        /// both. Return values are not checked, so a rejected document or short write is not
        /// reported. Null or empty text still yields a job with zero bytes.
        /// </summary>
        private void PrintData(string p_data, IntPtr p_hPrinter, DOCINFOA p_docInfo)
        {
            StartDocPrinter(p_hPrinter, 1, p_docInfo);
            StartPagePrinter(p_hPrinter);
            byte[] bytes = System.Text.Encoding.Default.GetBytes(p_data ?? "");
            int intWritten = 0;
            WritePrinter(p_hPrinter, bytes, bytes.Length, ref intWritten);
            EndPagePrinter(p_hPrinter);
            EndDocPrinter(p_hPrinter);
        }

        /// <summary>
        /// If the printer cannot be opened, the user sees a message box and nothing is sent.
        /// </summary>
        public void Print(string p_data, string p_printerName)
        {
            IntPtr hPrinter = IntPtr.Zero;
            var ret = OpenPrinter(p_printerName, ref hPrinter, IntPtr.Zero);
            if (!ret)
                Microsoft.VisualBasic.Interaction.MsgBox("Could not connect to printer.", Microsoft.VisualBasic.MsgBoxStyle.OkOnly, null);
            else
            {
                di.pDocName = DocName;
                di.pOutputFile = null;
                // A null data type lets the spooler use the printer's default, unlike StartDoc,
                // which forces RAW.
                di.pDataType = null;

                if (Copies > 1)
                {
                    // Runs from 1 to Copies inclusive, one job each. For example, Copies = 3 gives
                    // three separate jobs, each followed by a pause, so the call blocks for at
                    // least three seconds.
                    for (int i = 1; i <= Copies; i++)
                    {
                        PrintData(p_data, hPrinter, di);
                        // Blocks the calling thread for one second after every copy, the last one
                        // included.
                        System.Threading.Thread.Sleep(1000);
                    }
                }
                else
                {
                    PrintData(p_data, hPrinter, di);
                }
                // Reached only on the path where OpenPrinter succeeded, so ClosePrinter is never
                // given the zero handle.
                ClosePrinter(hPrinter);
            }
        }
    }
}
