using Bedrock.AntiFreeze;
using Bedrock.Autocomplete;
using Bedrock.Commands;
using Bedrock.GroupZSort;
using Bedrock.McpServer;
using Bedrock.ProxyReplacement;
using Bedrock.Snapping;
using Bedrock.WireDisplay;
using Bedrock.WireShape;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Bedrock
{
    /// <summary>
    /// Runs when the host loads the plug-in: applies the Harmony patches, builds the Bedrock menu
    /// once the editor exists, and starts every feature whose saved setting is on.
    /// </summary>
    public class BedrockLoader : GH_AssemblyPriority
    {
        private static bool _patchSuccess;

        public override GH_LoadingInstruction PriorityLoad()
        {
            // The resolver must be in place before the method that touches HarmonyLib is compiled.
            WireShapeResolver.Register();
            _patchSuccess = WireShapeLoader.ApplyPatches();

            Instances.DocumentServer.DocumentAdded += (server, doc) => HookDocument(doc);
            foreach (var doc in Instances.DocumentServer)
                HookDocument(doc);

            if (Instances.ActiveCanvas != null)
                OnCanvasCreated(Instances.ActiveCanvas);
            else
                Instances.CanvasCreated += OnCanvasCreated;

            return GH_LoadingInstruction.Proceed;
        }

        private static void OnCanvasCreated(GH_Canvas canvas)
        {
            Instances.CanvasCreated -= OnCanvasCreated;
            MenuBuilder.Build(Instances.DocumentEditor, _patchSuccess);
            SnapCanvasHook.Attach(canvas);
            StartFeatures();
        }

        /// <summary>
        /// Features that hook the canvas start once it exists.
        /// </summary>
        private static void StartFeatures()
        {
            McpServerManager.Start();
            if (PropagateRenameConfig.Enabled) PropagateRenameManager.Enable();
            if (GroupZSortConfig.Enabled) GroupZSortManager.Enable();
            if (AntiFreezeConfig.IsEnabled) AntiFreezeManager.Enable();
            if (WireDisplayConfig.Enabled) WireDisplayManager.Enable();
            if (ProxyReplacementConfig.Enabled) ProxyReplacementManager.Enable();
            AutocompleteManager.Enable();
        }

        /// <summary>
        /// New objects follow the icon display mode and the default panel colour.
        /// </summary>
        private static void HookDocument(GH_Document doc)
        {
            doc.ObjectsAdded += ToggleIconDisplayCommand.OnObjectsAdded;
            doc.ObjectsAdded += PanelDefaultsConfig.OnObjectsAdded;
            ToggleIconDisplayCommand.EnforceOnDocument(doc);
        }
    }
}
