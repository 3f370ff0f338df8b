/*
 * Aborts a Grasshopper solution that runs longer than the configured timeout. Enable hooks the
 * document server so that open and later-added documents report solution start and end. A start
 * re-arms one shared one-shot timer, and an end disposes it. If the timer fires while the active
 * canvas document is still processing, an abort is requested. Then, on the UI thread, parameter
 * data is cleared, the banner is shown and a warning is logged. Disable undoes every subscription
 * and kills the timer, and the _active flag turns repeated Enable or Disable calls into no-ops.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;

namespace Bedrock.AntiFreeze
{
    /// <summary>
    /// Anti-freeze: arms a timeout only while a Grasshopper solution is running.
    /// When the timeout elapses it aborts the active solution, then clears
    /// volatile data and shows a banner on the UI thread.
    /// </summary>
    public static class AntiFreezeManager
    {
        public static void Enable()
        {
            if (_active) return;
            _active = true;

            Instances.DocumentServer.DocumentAdded += OnDocumentAdded;
            Instances.DocumentServer.DocumentRemoved += OnDocumentRemoved;

            // Documents already open raise no DocumentAdded event, so they are hooked here;
            // Subscribe skips any already in the set.
            foreach (var doc in Instances.DocumentServer)
                Subscribe(doc);
        }

        public static void Disable()
        {
            if (!_active) return;
            _active = false;

            Instances.DocumentServer.DocumentAdded -= OnDocumentAdded;
            Instances.DocumentServer.DocumentRemoved -= OnDocumentRemoved;
            UnsubscribeAll();
            KillTimer();
        }

        private static void OnDocumentAdded(GH_DocumentServer sender, GH_Document doc)
        {
            // Documents added after Disable has cleared _active are not hooked.
            if (doc is not null && _active) Subscribe(doc);
        }

        private static void OnDocumentRemoved(GH_DocumentServer sender, GH_Document doc)
        {
            if (doc is not null) Unsubscribe(doc);
        }

        private static void Subscribe(GH_Document doc)
        {
            // HashSet.Add returns false for a document already hooked, so handlers are never
            // attached twice to one document.
            if (!_subscribedDocuments.Add(doc)) return;
            doc.SolutionStart += OnSolutionStart;
            doc.SolutionEnd += OnSolutionEnd;
        }

        private static void Unsubscribe(GH_Document doc)
        {
            // Only documents in the set are unhooked, so removing an unknown document does
            // nothing.
            if (!_subscribedDocuments.Remove(doc)) return;
            doc.SolutionStart -= OnSolutionStart;
            doc.SolutionEnd -= OnSolutionEnd;
        }

        private static void UnsubscribeAll()
        {
            foreach (var doc in _subscribedDocuments)
            {
                doc.SolutionStart -= OnSolutionStart;
                doc.SolutionEnd -= OnSolutionEnd;
            }
            // The set is cleared after the loop, because changing a HashSet inside its own foreach
            // would throw.
            _subscribedDocuments.Clear();
        }

        private static void OnSolutionStart(object? sender, GH_SolutionEventArgs e)
        {
            // One timer serves all documents, so a new start discards any pending timer and only
            // the latest solution is timed.
            KillTimer();

            int timeout = AntiFreezeConfig.TimeoutSeconds;
            // The setting is read at each start, so a change takes effect from the next solution;
            // zero or less leaves no timer armed.
            if (timeout <= 0) return;

            // Seconds become milliseconds, e.g. the default 2 gives 2000 ms; AutoReset false makes
            // it fire at most once.
            _timer = new System.Timers.Timer(timeout * 1000) { AutoReset = false };
            _timer.Elapsed += OnTimeout;
            _timer.Start();
        }

        private static void OnSolutionEnd(object? sender, GH_SolutionEventArgs e)
        {
            KillTimer();
        }

        /// <summary>
        /// System.Timers.Timer without a SynchronizingObject raises Elapsed on a thread-pool
        /// thread, not the UI thread.
        /// </summary>
        private static void OnTimeout(object? sender, System.Timers.ElapsedEventArgs e)
        {
            var activeDoc = Instances.ActiveCanvas?.Document;
            // The active canvas document is checked, not the sender; if it has left the Process
            // step, e.g. it ended just as the timer fired, nothing is aborted.
            if (activeDoc?.SolutionState != GH_ProcessStep.Process) return;

            // Stop the solution immediately, then do the UI clean-up on the UI thread.
            activeDoc.RequestAbortSolution();

            RhinoApp.InvokeOnUiThread(new Action(() =>
            {
                ClearVolatileData(activeDoc);
                AntiFreezeBanner.Show();
                BedrockLog.Warn(
                    $"AntiFreeze: solution aborted after {AntiFreezeConfig.TimeoutSeconds}s timeout.");
            }));
        }

        /// <summary>
        /// Empties standalone parameters and every input and output of components, leaves other
        /// object kinds alone, then redraws the canvas.
        /// </summary>
        private static void ClearVolatileData(GH_Document doc)
        {
            foreach (var obj in doc.Objects)
            {
                if (obj is IGH_Param param)
                {
                    param.ClearData();
                }
                else if (obj is IGH_Component comp)
                {
                    foreach (var input in comp.Params.Input)
                        input.ClearData();

                    foreach (var output in comp.Params.Output)
                        output.ClearData();
                }
            }

            Instances.ActiveCanvas?.Refresh();
        }


        /// <summary>
        /// Detaches OnTimeout before disposing and nulls the field, so repeated calls return at the
        /// null check.
        /// </summary>
        private static void KillTimer()
        {
            if (_timer == null) return;
            _timer.Stop();
            _timer.Elapsed -= OnTimeout;
            _timer.Dispose();
            _timer = null;
        }

        /// <summary>
        /// The one pending timeout, or null when no solution is being timed.
        /// </summary>
        private static System.Timers.Timer? _timer;
        private static bool _active;
        /// <summary>
        /// Documents currently hooked, so that Unsubscribe and UnsubscribeAll know what to detach.
        /// </summary>
        private static readonly HashSet<GH_Document> _subscribedDocuments = new();
    }
}
