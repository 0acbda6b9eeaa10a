/*
 * Platform hook that opens a file. The dialog title has a default, used when callers omit it.
 */
namespace AppTrainer.Interfaces
{
    public interface IDocumentViewer
    {
        void ShowDocumentFile(string filePath, string dialogTitle = "Datei öffnen mit");
    }
}
