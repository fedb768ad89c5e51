using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;

/// <summary>
/// Turns a solution's HTML into the files sent to customers: a PDF (iTextSharp's HTML worker, text
/// in the Chinese font STSong-Light) and a Word file (the HTML saved as a .doc).
/// </summary>
public static class ConvertPDF
{
    private const string Font = "STSong-Light";
    private static readonly Regex FontFamily = new Regex(@"font-family\s*:[^;""]*", RegexOptions.IgnoreCase);

    /// <summary>Writes destination/fileName.pdf from the HTML; false when it could not be written.</summary>
    public static bool CreatConvertFile(string html, string fileName, string destination)
    {
        try
        {
            WritePdf(html, Path.Combine(destination, fileName + ".pdf"));
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>Writes the PDF of the HTML into filePath (named after the company and organizeName) and answers its path.</summary>
    public static string CreatConvertFilePath(string html, string company, string filePath, string organizeName)
    {
        var path = Path.Combine(filePath, company + organizeName + "水处理方案.pdf");
        WritePdf(html, path);
        return path;
    }

    /// <summary>Writes the HTML as a Word file into filePath (named after the company) and answers its path.</summary>
    public static string CreatWordFilePath(string html, string company, string filePath)
    {
        var path = Path.Combine(filePath, company + "水处理方案.doc");
        File.WriteAllText(path, "<html xmlns:o=\"urn:schemas-microsoft-com:office:office\" xmlns:w=\"urn:schemas-microsoft-com:office:word\">"
            + "<head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"/></head><body>" + html + "</body></html>", Encoding.UTF8);
        return path;
    }

    private static void WritePdf(string html, string path)
    {
        var style = new StyleSheet();
        style.LoadTagStyle("body", "face", Font);
        style.LoadTagStyle("body", "encoding", "UniGB-UCS2-H");
        var props = new System.util.NullValueDictionary<string, object>();
        props["img_provider"] = new Images();
        using (var stream = new FileStream(path, FileMode.Create))
        {
            var doc = new Document(PageSize.A4);
            PdfWriter.GetInstance(doc, stream);
            doc.Open();
            var worker = new HtmlWorker(doc) { Style = style, InterfaceProps = props };
            // Every text takes the Chinese font: the fonts the HTML names are not on a server.
            worker.Parse(new StringReader(FontFamily.Replace(html ?? "", "font-family:" + Font)));
            doc.Close();
        }
    }

    /// <summary>Pictures that cannot be had (moved, host unreachable) are left blank.</summary>
    private class Images : IImageProvider
    {
        public Image GetImage(string src, System.util.INullValueDictionary<string, string> h, ChainedProperties cprops, IDocListener doc)
        {
            try
            {
                return Image.GetInstance(src);
            }
            catch (Exception)
            {
                return Image.GetInstance(1, 1, 1, 8, new byte[] { 255 });
            }
        }
    }
}
