/*
 * Switches floating parameters and components between icon and name display and remembers the last
 * chosen mode for each kind in the application settings. The two Execute methods gather targets,
 * preferring the selection and otherwise taking the whole document, and pass them to Toggle.
 * Toggle picks the opposite of the current state, records one undo event and stores the new mode.
 * OnObjectsAdded and EnforceOnDocument later read those stored modes and impose them on newly
 * added objects or on a whole document. The Get...State methods report Text, Icon or Mixed for
 * display.
 */
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using System.Windows.Forms;

namespace Bedrock.Commands
{
    /// <summary>
    /// Toggles floating params or components between icon and text display,
    /// preferring the selection and falling back to the whole document.
    /// The chosen mode is stored in the settings and applied to newly added objects.
    /// </summary>
    public static class ToggleIconDisplayCommand
    {
        private const string Prefix = "Bedrock.IconDisplay.";

        /// <summary>
        /// The mode last set by the param toggle.
        /// Used to enforce uniform state on newly added objects.
        /// </summary>
        public static GH_IconDisplayMode? EnforcedParamMode
        {
            get
            {
                // The stored value -1 means no enforced mode. Any value at or above zero is cast
                // back to the enum, and setting null writes -1.
                int val = Instances.Settings.GetValue(Prefix + "ParamMode", -1);
                return val >= 0 ? (GH_IconDisplayMode?)val : null;
            }
            private set
            {
                Instances.Settings.SetValue(Prefix + "ParamMode", value.HasValue ? (int)value.Value : -1);
            }
        }

        public static GH_IconDisplayMode? EnforcedComponentMode
        {
            get
            {
                int val = Instances.Settings.GetValue(Prefix + "ComponentMode", -1);
                return val >= 0 ? (GH_IconDisplayMode?)val : null;
            }
            private set
            {
                Instances.Settings.SetValue(Prefix + "ComponentMode", value.HasValue ? (int)value.Value : -1);
            }
        }

        public static string GetParamState(GH_Document doc)
        {
            var targets = CollectTargets<IGH_Param>(doc, p => p.Kind == GH_ParamKind.floating);
            if (targets.Count == 0)
            {
                // Unlike the Execute methods, this looks at every matching object in the document,
                // not at the selection. With no floating params, the report falls back to the
                // stored mode: Text only when it is name, and Icon when it is icon or unset.
                return EnforcedParamMode == GH_IconDisplayMode.name ? "Text" : "Icon";
            }
            return DescribeState(targets);
        }

        public static string GetComponentState(GH_Document doc)
        {
            var targets = CollectTargets<IGH_Component>(doc);
            if (targets.Count == 0)
            {
                return EnforcedComponentMode == GH_IconDisplayMode.name ? "Text" : "Icon";
            }
            return DescribeState(targets);
        }

        /// <summary>
        /// This counts the objects in name mode. If all are in name mode the result is Text, if
        /// none are it is Icon, and anything in between is Mixed; for example, 2 of 5 in name mode
        /// gives Mixed.
        /// </summary>
        private static string DescribeState(System.Collections.Generic.List<GH_DocumentObject> targets)
        {
            int textCount = 0;
            int total = targets.Count;
            foreach (var t in targets)
            {
                if (t.IconDisplayMode == GH_IconDisplayMode.name) textCount++;
            }
            if (textCount == total) return "Text";
            if (textCount == 0) return "Icon";
            return "Mixed";
        }

        public static void ExecuteForParams(GH_Document doc)
        {
            var targets = CollectTargets<IGH_Param>(doc, p => p.Kind == GH_ParamKind.floating, preferSelected: true);
            Toggle(doc, targets, isParamToggle: true);
        }

        public static void ExecuteForComponents(GH_Document doc)
        {
            var targets = CollectTargets<IGH_Component>(doc, preferSelected: true);
            Toggle(doc, targets, isParamToggle: false);
        }

        private static System.Collections.Generic.List<GH_DocumentObject> CollectTargets<T>(GH_Document doc, System.Func<T, bool> filter = null, bool preferSelected = false) where T : class, IGH_DocumentObject
        {
            System.Collections.Generic.IEnumerable<T> source = null;

            if (preferSelected)
            {
                var selected = doc.SelectedObjects().OfType<T>();
                if (filter != null) selected = selected.Where(filter);
                var selectedList = selected.Cast<GH_DocumentObject>().ToList();
                
                // A selection with no matching object falls through to the whole document. For
                // example, selecting only a component before the param toggle acts on every
                // floating param.
                if (selectedList.Count > 0)
                {
                    return selectedList;
                }
            }

            source = doc.Objects.OfType<T>();
            if (filter != null) source = source.Where(filter);
            
            return source.Cast<GH_DocumentObject>().ToList();
        }

        private static void Toggle(GH_Document doc, System.Collections.Generic.List<GH_DocumentObject> targets, bool isParamToggle)
        {
            GH_IconDisplayMode currentMode;
            if (targets.Count > 0)
            {
                // If any target is in text mode, set all to icon mode. Otherwise set all to text mode.
                currentMode = targets.Any(t => t.IconDisplayMode == GH_IconDisplayMode.name) ? GH_IconDisplayMode.name : GH_IconDisplayMode.icon;
            }
            else
            {
                // With no targets, the stored mode, or icon when unset, serves as the current
                // state, so the call still flips and stores the setting.
                currentMode = (isParamToggle ? EnforcedParamMode : EnforcedComponentMode) ?? GH_IconDisplayMode.icon;
            }

            // Only name and icon are produced. Any current mode other than name leads to name.
            var newMode = currentMode == GH_IconDisplayMode.name ? GH_IconDisplayMode.icon : GH_IconDisplayMode.name;
            var record = new GH_UndoRecord(isParamToggle ? "Toggle Param Display" : "Toggle Component Display");
            foreach (var obj in targets)
            {
                // Each object's state goes into the one undo record before its mode changes.
                record.AddAction(new GH_GenericObjectAction(obj));
                obj.IconDisplayMode = newMode;
                obj.Attributes.ExpireLayout();
            }
            if (record.ActionCount > 0)
                doc.UndoUtil.RecordEvent(record);

            // The new mode is stored even when there were no targets, so later enforcement on
            // added objects uses it.
            if (isParamToggle)
                EnforcedParamMode = newMode;
            else
                EnforcedComponentMode = newMode;

            if (targets.Count > 0)
            {
                doc.DestroyAttributeCache();
                Instances.ActiveCanvas?.Refresh();
            }
        }

        public static void OnObjectsAdded(object sender, GH_DocObjectEventArgs e)
        {
            if (!EnforcedParamMode.HasValue && !EnforcedComponentMode.HasValue) return;

            // The modes and the object list are captured now and applied later in a BeginInvoke
            // callback on the editor's UI thread, after the add event returns. When there is no
            // document editor, nothing is applied.
            var paramMode = EnforcedParamMode;
            var compMode = EnforcedComponentMode;
            var objects = e.Objects.ToList();
            var doc = e.Document;

            Instances.DocumentEditor?.BeginInvoke(new System.Action(() =>
            {
                bool anyChanged = false;
                foreach (var obj in objects)
                {
                    // A floating param takes the param mode, and continue skips the component
                    // check. Params of any other kind are left unchanged here.
                    if (paramMode.HasValue && obj is IGH_Param p && p.Kind == GH_ParamKind.floating)
                    {
                        p.IconDisplayMode = paramMode.Value;
                        obj.Attributes.ExpireLayout();
                        anyChanged = true;
                        continue;
                    }

                    if (compMode.HasValue && obj is IGH_Component c)
                    {
                        c.IconDisplayMode = compMode.Value;
                        obj.Attributes.ExpireLayout();
                        anyChanged = true;
                    }
                }

                if (anyChanged)
                {
                    doc?.DestroyAttributeCache();
                    Instances.ActiveCanvas?.Refresh();
                }
            }));
        }

        /// <summary>
        /// Applies the stored modes to every existing object in a document in the same way as
        /// OnObjectsAdded, but immediately on the calling thread. A null document, or the absence
        /// of any stored mode, makes this a no-op.
        /// </summary>
        public static void EnforceOnDocument(GH_Document doc)
        {
            if (doc == null) return;
            if (!EnforcedParamMode.HasValue && !EnforcedComponentMode.HasValue) return;

            bool anyChanged = false;
            foreach (var obj in doc.Objects)
            {
                if (EnforcedParamMode.HasValue && obj is IGH_Param p && p.Kind == GH_ParamKind.floating)
                {
                    p.IconDisplayMode = EnforcedParamMode.Value;
                    obj.Attributes.ExpireLayout();
                    anyChanged = true;
                    continue;
                }

                if (EnforcedComponentMode.HasValue && obj is IGH_Component c)
                {
                    c.IconDisplayMode = EnforcedComponentMode.Value;
                    obj.Attributes.ExpireLayout();
                    anyChanged = true;
                }
            }

            if (anyChanged)
            {
                doc.DestroyAttributeCache();
                Instances.ActiveCanvas?.Refresh();
            }
        }
    }
}
