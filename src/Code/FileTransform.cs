/*
 * Converts word-processing, spreadsheet and presentation files to PDF through late-bound COM
 * automation. Each static method resolves a server type from a ProgID, starts an instance, opens
 * the source file, exports it to the target path as PDF and closes the document. It returns true
 * on success and false if anything inside its try block throws. Its finally block quits the server
 * and runs two garbage-collection passes whether or not the conversion worked. The methods share
 * no state, so each call starts and quits its own server instance.
 */
using Aspose.Cells;
using Aspose.Slides;
using Aspose.Words;
using System;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace SharePint.Code
{
    public class FileTransform
    {
        public static bool WordToPdf(string pWordFile, string pSavePdf)
        {
            Type wordType = WpsOffice.Com.GetTypeFromProgID("KWps.Application");

            // The instance is created before the try, so a failure here propagates to the caller
            // instead of returning false.
            dynamic objWord = Activator.CreateInstance(wordType);
            try
            {

                dynamic objSelection = objWord.Documents.Open(pWordFile, Visible: false);

                // The interop assemblies supply only enum constants; every call on the server
                // object is resolved at run time through dynamic.
                objSelection.ExportAsFixedFormat(pSavePdf, Word.WdExportFormat.wdExportFormatPDF);

                objSelection.Close();



            }
            catch (Exception exc)
            {
                return false;
            }
            finally
            {

                objWord.Quit();

                // The repeated collect-and-wait pass lets objects freed by finalizers in the first
                // pass be reclaimed in the second.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return true;
        }




        public static bool ExcelToPdf(string pExcelFile, string pSavePdf)
        {

            Type excelType = WpsOffice.Com.GetTypeFromProgID("KET.Application");

            dynamic objExcel = Activator.CreateInstance(excelType);
            try
            {
                var xlTypePDF = Excel.XlFixedFormatType.xlTypePDF;
                object Unknow = Type.Missing;


                // Type.Missing fills each optional Open parameter by position, so the server's
                // defaults apply.
                dynamic objDoc = objExcel.Application.Workbooks.Open(pExcelFile, Unknow, Unknow, Unknow, Unknow, Unknow, Unknow, Unknow, Unknow, Unknow, Unknow, Unknow, Unknow, Unknow, Unknow);

                // In order, the arguments are PDF type, output path, standard quality, include
                // document properties, and do not ignore print areas.
                objDoc.ExportAsFixedFormat(xlTypePDF, pSavePdf, Excel.XlFixedFormatQuality.xlQualityStandard, true, false, Unknow, Unknow, Unknow, Unknow);
                objDoc.Close();

            }
            catch (Exception exc)
            {
                return false;
            }
            finally
            {
                objExcel.Quit();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return true;
        }





        public static bool PptToPdf(string pPptFile, string pSavePdf)
        {
            Type declType = WpsOffice.Com.GetTypeFromProgID("KWPP.Application");

            dynamic objPpt = Activator.CreateInstance(declType);
            try
            {
                // By the presentation Open signature, the three true values are ReadOnly, Untitled
                // and WithWindow.
                var ppt = objPpt.Presentations.Open(pPptFile, PowerPoint.MsoTriState.msoCTrue, PowerPoint.MsoTriState.msoCTrue, PowerPoint.MsoTriState.msoCTrue);
                // The third argument is EmbedTrueTypeFonts.
                ppt.SaveAs(pSavePdf, PowerPoint.PpSaveAsFileType.ppSaveAsPDF, PowerPoint.MsoTriState.msoTrue);
                ppt.Close();

            }
            catch (Exception exc)
            {
                return false;
            }
            finally
            {
                objPpt.Quit();

                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return true;
        }




    }
}
