namespace SelsaVex.Events
{
    /// <summary>
    /// The export options page that BtnCove widens the file options dialog for. Nothing adds this
    /// page to a dialog yet, so the cast in BtnCove.UpdateExportOptionsPage finds none.
    /// </summary>
    public class ExportOptionsPage
    {
    }
}
