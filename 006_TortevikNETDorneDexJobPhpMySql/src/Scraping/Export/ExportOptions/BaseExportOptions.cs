/*
 * Declares an abstract options base and fourteen subclasses, each named after one export format.
 * None of them adds a member, so a value of any of these types tells only which format it stands
 * for and carries no settings.
 */
namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.ExportOptions
{
    /// <summary>
    /// Being abstract, it cannot be created directly, and it gives subclasses nothing to inherit
    /// beyond object.
    /// </summary>
    public abstract class BaseExportOptions
    {

    }
    /// <summary>
    /// Empty like every sibling below.
    /// </summary>
    public class CodeGenExportOptions : BaseExportOptions
    {
    }

	public class CSVExportOptions : BaseExportOptions
	{
	}
    public class CSVForMSExcelExportOptions : BaseExportOptions
	{
	}
    public class Excel2007XLSXWorkbookExportOptions : BaseExportOptions
	{
	}
    public class Excel97_2003XLSWorkbookExportOptions : BaseExportOptions
	{
	}
    public class LaTeXExportOptions : BaseExportOptions
	{
	}
    public class MediaWikiExportOptions : BaseExportOptions
	{
	}
    public class MSWord2000ExportOptions : BaseExportOptions
	{
	}
    public class OpenDocumentSpreadsheetExportOptions : BaseExportOptions
	{
	}
    public class OpenDocumentTextExportOptions : BaseExportOptions
	{
	}
    public class PDFExportOptions : BaseExportOptions
	{
	}
    public class PHPArrayExportOptions : BaseExportOptions
	{
	}
    public class TexyTextExportOptions : BaseExportOptions
	{
	}
    public class YAMLExportOptions : BaseExportOptions
	{
	}
}
