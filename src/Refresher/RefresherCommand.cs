/*
 * Reloads Grasshopper by closing every open document, clearing the component server and unloading
 * objects, then reopening the saved documents in the editor. Execute runs these steps in order and
 * stops early if the user declines the warning or a document refuses to close. Documents without a
 * file path are closed but not reopened. The editor is loaded and shown through methods looked up
 * by name on the plug-in object, so a missing method is skipped rather than failing.
 */
using System.Reflection;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;

namespace Bedrock.Refresher;

// This command will close all documents and reload them afterwards.
internal static class RefresherCommand
{
    public static void Execute()
    {
        if (!ConfirmIfDocumentsOpen())
            return;

        var filePaths = CloseAllDocuments();
        if (filePaths == null)
            return;
        
        // Runs only once every document has been closed.
        Instances.ComponentServer.Clear();
        Instances.UnloadAllObjects(); 
        
        LoadGrasshopper(filePaths);
    }

    private static bool ConfirmIfDocumentsOpen()
    {
        if (Instances.DocumentServer.DocumentCount == 0) 
            return true;

        var result = MessageBox.Show(
            "You have documents open in Grasshopper.\nYou will lose all unsaved progress.\nDo you want to continue?",
            "Refresher",
            MessageBoxButtons.OKCancel,
            MessageBoxIcon.Warning);

        return result == DialogResult.OK;
    }

    private static List<string>? CloseAllDocuments()
    {
        var filePaths = new List<string>();
        while (Instances.DocumentServer.DocumentCount > 0)
        {
            var doc = Instances.DocumentServer[0];
            // Stops if a document refuses to close (the user cancelled): nothing is reloaded.
            if (!Instances.DocumentServer.SafeRemoveDocument(doc))
                return null;
            if (!string.IsNullOrEmpty(doc.FilePath))
                filePaths.Add(doc.FilePath);
        }
        return filePaths;
    }

    private static void LoadGrasshopper(List<string> filePaths)
    {
        var gh = RhinoApp.GetPlugInObject("Grasshopper");
        if (gh is null)
            return;
        
        var ghType = gh.GetType();
        // Loads the editor before the documents are added.
        ghType.GetMethod("LoadEditor")?.Invoke(gh, null);
        
        // Paths were collected in closing order, so reversing reopens them from the last closed to
        // the first.
        filePaths.Reverse();
        foreach (var filePath in filePaths)
            Instances.DocumentServer.AddDocument(filePath, true);

        ghType.GetMethod("ShowEditor")?.Invoke(gh, null);
    }
}
