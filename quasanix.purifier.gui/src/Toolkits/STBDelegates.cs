using quasanix.denovo;
using quasanix.msparser;
using quasanix.msquantlib;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Events;
using quasanix.purifier_api.Rover;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using quasanix.purifier_api.Utils;
using PurifierApiExtensionMethods;
using System.Diagnostics;

namespace quasanix.purifier.gui.Toolkits
{
    static class STBDelegates
    {
        static void openAnalysisInfoDlg(quasanix.purifier.gui.Lib.GUIProjectDocument document)
        {
            System.Windows.Window analysisInfoDlg = new quasanix.purifier.gui.Dialogs.AnalysisInfoDlg(document)
            {
                Owner = document.Application.ApplicationMainWindow
            };
            analysisInfoDlg.BusyShowDialog();
        }

        /// <summary>
        /// Loads a given search into memory
        /// </summary>
        /// <param name="newSearch">Search to load into memory</param>
        static void loadSearchIntoMemory(quasanix.purifier.gui.Lib.GUIProjectDocument document, quasanix.purifier_api.Search search, bool waitForLoaded)
        {
            // A search that is already loaded or loading is left alone, so repeated requests do
            // not stack dialogs or workers.
            if (search.Loaded || search.IsLoading)
            {
                return;
            }

            // This is checked again after the quantitation checks below, because another call may
            // have opened the dialog in the meantime.
            if (search.IsLoadingDialogDisplayed())
            {
                // an inner queue from another call still waiting user input from a dialog
                return;
            }

            // Only searches owned by this document's project manager are loaded. Any other search
            // is ignored without a message.
            if (search.ProjectManager == document.ProjectManager)
            {
                // Add long wait helper to global object so that any code can turn off the wait cursor without having to do it in the UI thread.
                using (var wfhWaitHelper = new WFHLongWaitHelper(document.Application.ScanViewManager, document.Application.ExplorerTreesManager))
                {
                    bool hasMS1Quantitation = false;
                    bool hasMS2Quantitation = false;

                    var taskID = search.TaskId;
                    var tunerStatus = search.ProjectManager.GetSearchStatus(taskID);
                    // A search whose task reports no error but has no results file has nothing to
                    // load yet, so the call returns quietly.
                    if (tunerStatus != null && tunerStatus.getError() == 0 && String.IsNullOrWhiteSpace(tunerStatus.getResultsFile()) == true)
                    {
                        return;
                    }

                    bool isLoadSearch = false;
                    bool isLoadQuant = false;

                    using (WaitCursor wait = new WaitCursor(document.Application))
                    {
                        if (search.QuantitationMethod != null)
                        {
                            hasMS1Quantitation = search.QuantitationMethod.IsMS1QuantMethod();
                            hasMS2Quantitation = search.QuantitationMethod.IsMS2QuantMethod();
                        }

                        // If quantitation is null then that means the search has already
                        // been quantified in Distiller, therefore it is safe to stay the
                        // same.
                        if (document.ProjectManager.DistillerData.getQuantForSearch(search.TaskId) != null)
                        {
                            if (!hasMS1Quantitation)
                            {
                                hasMS1Quantitation = true;
                            }
                        }
                        else
                        {
                            if (hasMS1Quantitation)
                            {
                                hasMS1Quantitation = false;
                            }
                        }

                        if (search.IsLoadingDialogDisplayed())
                        {
                            // an inner queue from another call still waiting user input from a dialog
                            return;
                        }

                        // The flag is set before the dialog and cleared in finally, so an
                        // exception or a cancel never leaves it stuck and blocking later loads.
                        search.SetLoadingDialogDisplayed(true);
                        try
                        {
                            // wait on hide before interupting the UI with a dialog
                            if (document.Application.ProgressDialog != null)
                            {
                                // The progress dialog is hidden while the load dialog is modal and
                                // shown again in finally.
                                document.Application.ProgressDialog.RequestHide();
                            }

                            // A cancelled dialog re-enables the application, because nothing else
                            // will on this path.
                            if (!showLoadSearchDlg(document, search, hasMS1Quantitation, hasMS2Quantitation, wait, out isLoadSearch, out isLoadQuant))
                            {
                                document.Application.SetIsEnabled(true);
                                document.Application.ApplicationMainWindow.RequestRefresh();
                                return;
                            }
                        }
                        finally
                        {
                            search.SetLoadingDialogDisplayed(false);

                            if (document.Application.ProgressDialog != null)
                            {
                                document.Application.ProgressDialog.RequestUnhide();
                            }
                        }
                    }

                    if (isLoadSearch)
                    {
                        // ISLOADQUANT is stored on the search so loadSearch can decide whether to
                        // rebuild the protein quantitation table after loading.
                        search.SetDynamicFieldValue(DynamicFieldNames.ISLOADQUANT, isLoadQuant);
                        // The waitForLoaded argument selects the opposite async flag. When the
                        // caller wants to wait, loadSearch blocks until the worker job has
                        // finished.
                        if (!waitForLoaded)
                        {
                            loadSearch(document, search, true);
                        }
                        else
                        {
                            loadSearch(document, search, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads a search into memory
        /// </summary>
        /// <param name="search">Search to load into memory</param>
        static async void loadSearch(quasanix.purifier.gui.Lib.GUIProjectDocument document, quasanix.purifier_api.Search search, bool async)
        {
            bool ms1RecalcAfterLoad = false;

            // If this is true it forces a reload and does an MS1 recalculation
            // afterwards. In a search with multiple ranges, a separate MS1
            // recalculation call is long-running and unnecessary. So the check
            // only occurs if the search hasn't already been invalidated for a full
            // reload.
            if (!(ms1RecalcAfterLoad) && document.IsDynamicFieldPresent(DynamicFieldNames.MS1QUANTRANGES))
            {
                if (document.GetDynamicFieldValue<PurifierNumberRanges>(DynamicFieldNames.MS1QUANTRANGES) != null &&
                    document.MS1QuantReloadSettings == quasanix.purifier.gui.Lib.GUIProjectDocument.MS1QuantReloadOptions_e.RecalcQuant)
                {
                    ms1RecalcAfterLoad = true;
                }
            }

            document.Application.SetIsEnabled(false);

            var loadSearchWorker = new quasanix.purifier_api.tasks.Worker(true);
            loadSearchWorker.DoWork += document.Application.MascotSearchManager.DoWork_LoadSearchResult;

            // Do the recalculation in a new worker: if a recalc is needed, all the results
            // have to be purged from the search object in order for a successful reload.
            if (ms1RecalcAfterLoad)
            {
                // The recalculation call is placed before the main load to prepare everything
                // the recalc needs. It will therefore synchronously load the quant results
                // then unload them again before starting a search reload.
                // 
                // If the quant results are already loaded, it's difficult to find out
                // why: the result of searching for an existing recalc only has a zero error
                // code. So unload the quant result but don't clear the quant method as
                // it's needed on the first load.
                // 
                // A straightforward ms1QuantResults.Unload() isn't appropriate, because if
                // the report was custom loaded but then one of its children were deleted,
                // subsequent lazy-loading of the sequeral report would be down from the custom
                // base (without inherited spectral counts). Therefore use Dispose instead
                // which destroys all the lazy-loadable parameters. In this circumstance
                // it's fine to dispose since the quantitation results are about to be
                // recalculated.
                //
                // It's not simple just to call ApplicationMainWindow.Dispatcher.Invoke
                // on the main thread because reloading search data for the sequence
                // database also needs to happen on the main thread and it becomes
                // deadlocked.
                if (document.LoadedSearch.QuantitationResults != null)
                {
                    // The quantitation is unloaded and marked for deletion, and both quantitation
                    // tables are detached, before the reload. Off the UI thread this is
                    // marshalled, because the tables are UI objects.
                    if (GUIUtils.IsUIThread)
                    {
                        if (document.LoadedSearch.QuantitationResults != null)
                        {
                            document.LoadedSearch.QuantitationResults.Unload(true);
                            document.LoadedSearch.QuantitationResults.IsDelete = true;
                            document.Application.ProteinQuantitationTable.CurrentSearch = null;
                            document.Application.PeptideQuantitationTable.Search = null;
                        }
                    }
                    else
                    {
                        RunOnUIThread<bool>.Run(document.Application,
                            (objects) =>
                            {
                                if (document.LoadedSearch.QuantitationResults != null)
                                {
                                    document.LoadedSearch.QuantitationResults.Unload(true);
                                    document.LoadedSearch.QuantitationResults.IsDelete = true;
                                    document.Application.ProteinQuantitationTable.CurrentSearch = null;
                                    document.Application.PeptideQuantitationTable.Search = null;
                                }
                                return true;
                            }, document);
                    }
                }

                // after loading search in main added to queue then do recalc on all the query numbers
                loadSearchWorker.RunWorkerCompleted += QTBDelegates.Worker_RunRecalcQuant;
            }

            loadSearchWorker.RunWorkerCompleted += document.Application.MascotSearchManager.Worker_LoadSearchResultCompleted;

            // If a load quantitation process was initiated, after loading search info the protein grouping
            // quantitation results will need to be rebuilt. In MS2 quant search loading a search is
            // always a protein load because protein comparison has been performed in Distiller.
            if ((search.IsDynamicFieldPresent(DynamicFieldNames.ISLOADQUANT) && search.GetDynamicFieldValue<bool>(DynamicFieldNames.ISLOADQUANT)))
            {
                loadSearchWorker.RunWorkerCompleted += QTBDelegates.Worker_SetProteinQuantitationTableSearch;
            }

            if (async)
            {
                // killing off a task (i.e. cancelling load search) would allow the search data to be partially loaded
                // to memory, in which follow-up calls would overcall mascot server, if it never caught the
                // cancel load. Better to wait for it to finish.
                await Task.Run(() => quasanix.purifier_api.tasks.WorkerJobQueue.GetDefaultWorkerJobQueue().
                    QueueWorker(new quasanix.purifier_api.tasks.WorkerJob(loadSearchWorker, search, 
                    1, 
                    quasanix.purifier_api.tasks.TaskNames.GetTaskDisplayName(quasanix.purifier_api.tasks.TaskNames.TASK_OPENSEARCHRESULT),
                    quasanix.purifier_api.tasks.WorkerJob.ThreadSettings.AllowSilentCancel)));

                // Worker errors take priority. A quantitation load error is reported only when the
                // search itself loaded without error.
                if (loadSearchWorker.Error != 0)
                {
                    PurifierGUISettings.PurifierApplication.ReportError(loadSearchWorker.ErrorMessage);
                }
                else if (!search.LoadQuantitationErrorHandler.isValid())
                {
                    // A search can load its quantitation async and yet have a loading error
                    PurifierGUISettings.PurifierApplication.ReportError(search.LoadQuantitationErrorHandler, true);
                }
            }
            else
            {
                // This path blocks the calling thread until the queued job is done, so errors can
                // be reported in order, as on the async path.
                Task.Factory.StartNew(() =>
                {
                    quasanix.purifier_api.tasks.WorkerJobQueue.GetDefaultWorkerJobQueue().
                    QueueWorker(new quasanix.purifier_api.tasks.WorkerJob(loadSearchWorker, search,
                    1,
                    quasanix.purifier_api.tasks.TaskNames.GetTaskDisplayName(quasanix.purifier_api.tasks.TaskNames.TASK_OPENSEARCHRESULT),
                    quasanix.purifier_api.tasks.WorkerJob.ThreadSettings.AllowSilentCancel));
                }).WaitForCompleted(null);

                if (loadSearchWorker.Error != 0)
                {
                    PurifierGUISettings.PurifierApplication.ReportError(loadSearchWorker.ErrorMessage);
                }
                else if (!search.LoadQuantitationErrorHandler.isValid())
                {
                    PurifierGUISettings.PurifierApplication.ReportError(search.LoadQuantitationErrorHandler, true);
                }
            }
        }

        static bool showLoadSearchDlg(quasanix.purifier.gui.Lib.GUIProjectDocument document, quasanix.purifier_api.Search search,
            bool hasMS1Quantitation, bool hasMS2Quantitation, quasanix.purifier.gui.Utilities.WaitCursor wait, out bool loadSearch, out bool loadQuant)
        {
            loadSearch = false;
            loadQuant = false;

            try
            {
                Object[] parameters = new Object[] { document, search, hasMS1Quantitation, hasMS2Quantitation, wait };

                // The dialog is always shown on the UI thread
                if (GUIUtils.IsUIThread == false)
                {
                    var result = RunOnUIThread<Tuple<Boolean, Boolean, Boolean>>.Run(document.Application, STBDelegates.DoShowLoadSearchDlg, parameters);

                    loadSearch = result.Item2;
                    loadQuant = result.Item3;

                    return result.Item1;
                }

                Tuple<Boolean, Boolean, Boolean> backgroundResult = STBDelegates.DoShowLoadSearchDlg(parameters);

                loadSearch = backgroundResult.Item2;
                loadQuant = backgroundResult.Item3;

                return backgroundResult.Item1;
            }
            catch (System.Exception ex)
            {
                document.Application.ReportException(ex, ms_loggingmonitor.Source_e.SRC_Purifier);
                // started dialog thread but not finished it, so must return values for not doing anything
                loadSearch = false;
                loadQuant = false;

                return false;
            }
        }

        public static Tuple<Boolean, Boolean, Boolean> DoShowLoadSearchDlg(params Object[] args)
        {
            try
            {
                // only show the dialog on the UI thread
                if (GUIUtils.IsUIThread == false)
                {
                    return new Tuple<Boolean, Boolean, Boolean>(false, false, false);
                }

                bool isLoadSearch = false;
                bool isLoadQuant = false;

                var document = args[0] as quasanix.purifier.gui.Lib.GUIProjectDocument;
                var search = args[1] as quasanix.purifier_api.Search;
                if (!search.IsValid)
                {
                    return new Tuple<Boolean, Boolean, Boolean>(false, false, false);
                }

                var hasMS1Quantitation = (Boolean)args[2];
                var hasMS2Quantitation = (Boolean)args[3];

                // If this is a Quant Toolbox session, reloading a replicate search for which
                // Distiller has not performed quantitation leaves the loaded search instance
                // with a replicate quantitation method. If the quantitation is purged the entire
                // distiller xml in memory is cleared, but not the distillerdata on disk, The
                // search is then reloaded. The replicate method would instigate reloading the
                // quantitation (producing a further error) if this method is not checked-off.
                if (hasMS1Quantitation &&
                    document.ProjectManager.ProjectType == quasanix.msquantlib.QuantlibProject.PRJ_TYPE.FROM_PROJECT &&
                    search.QuantitationMethod.IsReplicate())
                {
                    hasMS1Quantitation = false;
                }

                // A new search is loaded with quantitation and without a dialog on its first
                // display only. The BEENDISPLAYED field prevents this from happening a second
                // time.
                if (search.IsNewSearch && !search.IsDynamicFieldPresent(DynamicFieldNames.BEENDISPLAYED))
                {
                    search.SetDynamicFieldValue<bool>(DynamicFieldNames.BEENDISPLAYED, true);
                    return new Tuple<Boolean, Boolean, Boolean>(true, true, true);
                }

                // A search that started loading in the meantime continues without starting a
                // second load.
                if (search.IsLoading || search.Loaded)
                {
                    return new Tuple<Boolean, Boolean, Boolean>(true, false, false);
                }

                var wait = args[4] as quasanix.purifier.gui.Utilities.WaitCursor;
                // The wait cursor is paused while the user answers, and resumed only if the dialog
                // is accepted.
                wait.PauseWait();

                var restoreCursor = Mouse.OverrideCursor != null;
                if (restoreCursor)
                {
                    document.Application.UseStandardCursor();
                }

                // The quantitation choices are shown for MS2 methods, or for MS1 methods in the
                // Quant Toolbox.
                var showDlg = hasMS2Quantitation || (hasMS1Quantitation && quasanix.purifier.gui.settings.PurifierGUISettings.IsQuantitationToolbox);

                using (quasanix.purifier.gui.Dialogs.LoadSearchDlg loadSearchDlg = new quasanix.purifier.gui.Dialogs.LoadSearchDlg(search, showDlg))
                {
                    loadSearchDlg.Owner = document.Application.ApplicationMainWindow;
                    document.Application.ApplicationMainWindow.Activate();

                    if (loadSearchDlg.BusyShowDialog() == true)
                    {
                        document.Application.ApplicationMainWindow.Activate();
                    }
                    else
                    {
                        return new Tuple<Boolean, Boolean, Boolean>(false, false, false);
                    }

                    wait.UnpauseWait();
                    isLoadSearch = loadSearchDlg.IsLoadSearch;
                    isLoadQuant = loadSearchDlg.IsLoadQuant;

                    if (restoreCursor)
                    {
                        document.Application.UseWaitCursor();
                    }

                    return new Tuple<Boolean, Boolean, Boolean>(true, isLoadSearch, isLoadQuant);
                }
            }
            catch (System.Exception ex)
            {
                ms_loggingmonitor.getDefaultMonitor().LogException(ex, ms_loggingmonitor.Source_e.SRC_Purifier, PurifierApiEnvironment.IsLogExceptionStackTrace);

                // started dialog thread but not finished it, so must return values for not doing anything
                return new Tuple<Boolean, Boolean, Boolean>(false, false, false);
            }
        }

        /// <summary>
        /// Loads a given search into memory as part of a new search process
        /// </summary>
        /// <param name="newSearch">Search to load into memory</param>
        static void loadNewSearchIntoMemory(quasanix.purifier_api.Search newSearch)
        {
            if (newSearch.ProjectManager != null)
            {
                if (!newSearch.IsNewSearch)
                {
                    PurifierGUISettings.PurifierApplication.LogMessage("Passed 'new' search is not a new search, exiting call", ms_loggingmonitor.Level_e.WARNING);
                }

                if (PurifierGUISettings.PurifierApplication != null)
                {
                    quasanix.purifier.gui.Lib.GUIProjectDocument document = PurifierGUISettings.PurifierApplication.GetProjectDocument(newSearch.ProjectManager);

                    try
                    {
                        // The UI-thread work sets done, and this thread polls every 100 ms until
                        // it is set. If the handler throws, the loop is not reached, because the
                        // exception goes to the catch.
                        var done = new LockableValue<Boolean>(false);
                        document.Application.ApplicationMainWindow.Dispatcher.Invoke((Action)HandleUIProcess);
                        
                        // Wait until loadSearchIntoMemory has completed on the UI thread.
                        while (!done.Value)
                        {
                            System.Threading.Thread.Sleep(100);
                        }

                        void HandleUIProcess()
                        {
                            using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                            {
                                using (new WaitCursor())
                                {
                                    // Unload the LoadedSearch if a search was last opened on the last project tab.
                                    if (document.LoadedSearch != null && document.LoadedSearch.Loaded)
                                    {
                                        document.LoadedSearch = null;
                                    }

                                    loadSearchIntoMemory(document, newSearch, false);
                                    done.Value = true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ms_loggingmonitor.getDefaultMonitor().LogException(ex, ms_loggingmonitor.Source_e.SRC_Purifier, PurifierApiEnvironment.IsLogExceptionStackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the PeakList tree with Mascot (withheld) peptide match data
        /// </summary>
        /// <param name="search">Search containing matches to add to the peak list tree</param>
        static void loadPeakListMascotMatches(IPurifierTreeNode parentNode, quasanix.purifier_api.Search search, IPurifierGUIApplication application)
        {
            parentNode.Application.ExplorerTreesManager.PeakListsTree.ProcessSearchNodesToRemoveQueue();

            // Removing the handler before adding it keeps exactly one subscription however many
            // times this runs.
            search.PropertyChanged -= quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.ExplorerTreesManager.PeakListsTree.Search_PropertyChanged;
            search.PropertyChanged += quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.ExplorerTreesManager.PeakListsTree.Search_PropertyChanged;

            if (parentNode is PeakListTreePeakListNode)
            {
                (parentNode as PeakListTreePeakListNode).AddSearchPeptideNodes(search);
                (parentNode as PeakListTreePeakListNode).AddSearchProteinsNode(search);
            }
            else
            {
                var nodes = new List<IPurifierTreeNode>(parentNode.GetNodes());

                var treeControl = quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.ExplorerTreesManager.PeakListsTree != null ? quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.ExplorerTreesManager.PeakListsTree : null;

                try
                {
                    if (treeControl != null)
                    {
                        treeControl.BeginUpdate();
                    }

                    using (quasanix.purifier_api.progress.PurifierAggregatingProgressWrapper progress = new quasanix.purifier_api.progress.PurifierAggregatingProgressWrapper(1, "LoadingPeptideMatches"))
                    {
                        using (new WFHLongWaitHelper(application.ScanViewManager, application.ExplorerTreesManager))
                        {
                            Int16 longPct = 0;
                            Int16 lastLongPct = 0;

                            for (int index = 0; index < nodes.Count; index++)
                            {
                                if (nodes[index] is PeakListTreePeakListNode)
                                {
                                    (nodes[index] as PeakListTreePeakListNode).AddSearchPeptideNodes(search);
                                    (nodes[index] as PeakListTreePeakListNode).AddSearchProteinsNode(search);
                                }

                                // The percentage comes from the index before the node is
                                // processed. For example, index 3 of 8 nodes gives 37, so the last
                                // step reports under 100.
                                longPct = (Int16)((double)index / nodes.Count * 100);
                                if (longPct != lastLongPct)
                                {
                                    lastLongPct = longPct;
                                    progress.UpdateProgress(1, longPct);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // The code block here can throw an exception in a InvokeOnUIThread Action that leaves the tree in begin-update mode,
                    // so always end the update here.
                    if (treeControl != null)
                    {
                        treeControl.CallEndUpdate();
                        treeControl.RecalcLayout();
                    }
                }
            }
        }

        /// <summary>
        /// Adds a protein node to the given search node
        /// </summary>
        /// <param name="document">Document that the search comes from</param>
        /// <param name="search">Search to populate proteins with</param>
        static void loadProteinsTree(quasanix.purifier.gui.Lib.GUIProjectDocument document, quasanix.purifier_api.Search search)
        {
            if (search.ProjectManager == document.ProjectManager)
            {
                if (search.Loaded == true)
                {
                    if (search.AnyPeptideSummaryMatches == true)
                    {
                        using (new WFHLongWaitHelper(document.Application))
                        {
                            using (new WaitCursor())
                            {
                                document.Application.ExplorerTreesManager.ProteinsTree.AddProjectDocumentNode(document);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads proteins nodes into proteins tree
        /// </summary>
        /// <param name="node">Search Node</param>
        static void loadProteinsTreeProteinsNodes(quasanix.purifier.gui.Trees.ProteinsTreeProjectDocumentNode node)
        {
            // Without a proteins manager or a hit count there is nothing to add, and the tree is
            // left untouched.
            if (node.ProjectDocument.ProjectManager.LoadedSearch.ProteinsManager == null ||
                node.ProjectDocument.ProjectManager.LoadedSearch.ProteinsManager.NumberOfHits == null)
            {
                return;
            }

            node.Application.InvokeOnUIThread(() =>
            {
                var search = node.ProjectDocument.ProjectManager.LoadedSearch;
                IPurifierWinFormsTree proteinsTreeControl = node.Application.ExplorerTreesManager.ProteinsTree != null ? node.Application.ExplorerTreesManager.ProteinsTree : null;

                if (search != null && search.Loaded == true && search.IsValid == true)
                {
                    // get the number of proteins in the search
                    int numHits = search.ProteinsManager.NumberOfHits.Value;
                    int lastPct = 0;

                    if (proteinsTreeControl != null)
                    {
                        proteinsTreeControl.BeginUpdate();
                        proteinsTreeControl.SuspendLayout();
                    }

                    using (new WFHLongWaitHelper(node.Application))
                    {
                        using (quasanix.purifier_api.progress.PurifierProgressWrapper progress = new quasanix.purifier_api.progress.PurifierProgressWrapper(1, quasanix.purifier.gui.resources.Trees.IDS_LOADING_PROTEIN_NODES))
                        {
                            progress.UpdateProgressIndeterminate();

                            // loop through the number of hits
                            for (int hitNumber = 1; hitNumber <= numHits; hitNumber++)
                            {
                                // load the protein into the search tree
                                int numProteins = search.ProteinsManager.GetNumberOfFamilyMembers(hitNumber).Value;

                                for (int i = 1; i <= numProteins; i++)
                                {
                                    node.AddChildNode(new quasanix.purifier.gui.Trees.ProteinsTreeProteinNode(search.ProteinsManager.GetProtein(hitNumber, i), search, false));
                                }

                                // For example, hit 25 of 200 gives 12 percent. Progress is sent
                                // only when the whole percentage rises.
                                int curPct = (int)((double)hitNumber / numHits * 100);
                                if (curPct > lastPct)
                                {
                                    lastPct = curPct;
                                    progress.UpdateProgress(1, (short)curPct);
                                }
                            }
                        }

                        // Make sure unassigned node is on the end they are sorted alphabetically, so it can be found,
                        // and doesn't get inserted higher up the tree
                        node.AddChildNode(new quasanix.purifier.gui.Trees.ProteinsTreeUnassignedNode(search));
                    }

                    if (proteinsTreeControl != null)
                    {
                        proteinsTreeControl.CallEndUpdate();
                        proteinsTreeControl.ResumeLayout();
                        proteinsTreeControl.RecalcLayout();
                    }

                    node.Application.ExplorerTreesManager.ActiveTree = node.Application.ExplorerTreesManager.ProteinsTree;
                }

                else if (search != null)
                {
                    node.Application.ReportError(search);
                }
            });
        }

        /// <summary>
        /// Loads peptide match nodes into a protein node
        /// </summary>
        /// <param name="node">Protein node</param>
        static void loadProteinPeptideMatchNodes(quasanix.purifier.gui.Trees.ProteinsTreeProteinNode node)
        {
            using (new WFHLongWaitHelper(node.Application))
            {
                using (new WaitCursor())
                {
                    quasanix.purifier_api.Search search = node.Search;
                    quasanix.purifier_api.Protein.IPurifierProtein protein = node.Protein;

                    var isProteinFamilyReport = search.ProteinsManager.IsProteinFamilyReport;

                    quasanix.purifier.gui.Trees.ProteinsTreeProteinGroupingNode similarGroup = null;
                    quasanix.purifier.gui.Trees.ProteinsTreeProteinGroupingNode subsetGroup = null;

                    node.Application.ExplorerTreesManager.SuspendTreeLayout(TreeType_e.Proteins);

                    // Family reports list same-set proteins unconditionally when enabled. Subsets
                    // are skipped for member 0 and for the last member of the hit.
                    if (isProteinFamilyReport != null && isProteinFamilyReport == true)
                    {
                        if (search.SearchDisplaySettings.IsFamilyShowSamesets == true)
                        {
                            int hit = 1;
                            string firstAccession = protein.Accession;
                            int firstHitNumber = protein.GetMascotProtein().getDB();

                            quasanix.purifier_api.Protein.PurifierProteinMascot proteinMatch = null;

                            // Hits are requested from 1 upwards until null. The group node is
                            // created only once a first match exists, so empty groups are never
                            // added.
                            while ((proteinMatch = search.ProteinsManager.GetNextSimilarProteinOf(protein as quasanix.purifier_api.Protein.PurifierProteinMascot, hit)) != null)
                            {
                                if (similarGroup == null)
                                {
                                    similarGroup = new quasanix.purifier.gui.Trees.ProteinsTreeProteinGroupingNode(node, true);
                                }

                                similarGroup.AddChildNode(new quasanix.purifier.gui.Trees.ProteinsTreeProteinNode(proteinMatch, search, true));
                                hit++;
                            }
                        }

                        if (search.SearchDisplaySettings.IsFamilyShowSubsets == true)
                        {
                            var topHitNumber = protein.GetHitNumber();
                            var topMemberNumber = protein.GetMemberNumber();

                            if (topMemberNumber != null && !(topMemberNumber == 0 || (topMemberNumber != null && topMemberNumber == search.ProteinsManager.GetNumberOfFamilyMembers(topHitNumber.Value))))
                            {
                                quasanix.purifier_api.Protein.PurifierProteinMascot proteinMatch = null;

                                var hit = 1;
                                while ((proteinMatch = search.ProteinsManager.GetNextSubsetProteinOf(protein as quasanix.purifier_api.Protein.PurifierProteinMascot, hit)) != null)
                                {
                                    if (subsetGroup == null)
                                    {
                                        subsetGroup = new quasanix.purifier.gui.Trees.ProteinsTreeProteinGroupingNode(node, false);
                                    }

                                    var newChild = new quasanix.purifier.gui.Trees.ProteinsTreeProteinNode(proteinMatch, search, true);

                                    subsetGroup.AddChildNode(newChild);

                                    // subset nodes start off expanded, showing the member-hits - so they need to be loaded here
                                    {
                                        quasanix.purifier_api.Protein.PurifierProteinMascot proteinMatch2 = null;

                                        var hit2 = 1;
                                        while ((proteinMatch2 = search.ProteinsManager.GetNextSimilarProteinOf(proteinMatch, hit2)) != null)
                                        {
                                            newChild.AddChildProtein(proteinMatch2);

                                            hit2++;
                                        }
                                    }

                                    hit++;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (search.SearchDisplaySettings.IsShowSamesets == true)
                        {
                            int hit = 1;
                            quasanix.purifier_api.Protein.PurifierProteinMascot proteinMatch = null;

                            while ((proteinMatch = search.ProteinsManager.GetNextSimilarProteinOf(protein as quasanix.purifier_api.Protein.PurifierProteinMascot, hit)) != null)
                            {
                                if (similarGroup == null)
                                {
                                    similarGroup = new quasanix.purifier.gui.Trees.ProteinsTreeProteinGroupingNode(node, true);
                                }

                                similarGroup.AddChildNode(new quasanix.purifier.gui.Trees.ProteinsTreeProteinNode(proteinMatch, search, true));
                                hit++;
                            }
                        }

                        if (search.SearchDisplaySettings.ShowSubsets > 0)
                        {
                            // Only subsets scoring within the given fraction of this protein's
                            // score are kept. For example, a score of 80 with ShowSubsets 0.25
                            // gives a threshold of 60.
                            double subsetThreshold = node.Protein.GetMascotProtein().getScore() * (1.0 - search.SearchDisplaySettings.ShowSubsets);
                            quasanix.purifier_api.Protein.PurifierProteinMascot proteinMatch = null;

                            var hit = 1;
                            while ((proteinMatch = search.ProteinsManager.GetNextSubsetProteinOf(protein as quasanix.purifier_api.Protein.PurifierProteinMascot, hit)) != null)
                            {
                                if (proteinMatch.MascotProtein.getScore() >= subsetThreshold)
                                {
                                    if (subsetGroup == null)
                                    {
                                        subsetGroup = new quasanix.purifier.gui.Trees.ProteinsTreeProteinGroupingNode(node, false);
                                    }

                                    subsetGroup.AddChildNode(new quasanix.purifier.gui.Trees.ProteinsTreeProteinNode(proteinMatch, search, true));
                                }

                                hit++;
                            }
                        }
                    }

                    // Group nodes are attached after both are built, with same sets ahead of
                    // subsets.
                    if (similarGroup != null)
                    {
                        node.AddChildNode(similarGroup);
                    }

                    if (subsetGroup != null)
                    {
                        node.AddChildNode(subsetGroup);
                    }

                    node.Application.ExplorerTreesManager.ResumeTreeLayout(TreeType_e.Proteins);

                    var worker = new quasanix.purifier_api.tasks.Worker(true);
                    worker.AddRunWorkerCompletedEventArgsParameters("Node", node);
                    worker.DoWork += doWork_LoadProteinPeptideMatches;
                    worker.RunWorkerCompleted += loadProteinPeptideMatches_Completed;

                    // The window stays disabled until loadProteinPeptideMatches_Completed
                    // re-enables it in its finally block.
                    node.Application.ApplicationMainWindow.IsEnabled = false;
                    node.Application.UseWaitCursor();

                    quasanix.purifier_api.tasks.WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(new quasanix.purifier_api.tasks.WorkerJob(worker, node, 1,
                        quasanix.purifier_api.tasks.TaskNames.TASK_POPULATING_PROTEIN_PEPTIDE_MATCHES,
                        quasanix.purifier_api.tasks.WorkerJob.ThreadSettings.AllowSilentCancel | quasanix.purifier_api.tasks.WorkerJob.ThreadSettings.ReadOnly));
                }
            }
        }

        /// <summary>
        /// Event raised on completion of loading peptide match nodes
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="args">Arguements</param>
        static void loadProteinPeptideMatches_Completed(quasanix.purifier_api.tasks.Worker sender, System.ComponentModel.RunWorkerCompletedEventArgs args)
        {
            object oNode;
            if (((quasanix.purifier_api.tasks.PurifierRunWorkerCompletedEventArgs)args).TryGetParameterValue("Node", out oNode))
            {
                quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.InvokeOnUIThread(() =>
                {
                    quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.ExplorerTreesManager.SuspendTreeLayout(TreeType_e.Proteins);

                    try
                    {
                        // On cancel or failure the children are cleared and HasChildren is set
                        // back, so the node can be expanded and loaded again.
                        if (!(bool)args.Result)
                        {
                            (oNode as IPurifierTreeNode).ClearChildNodes(true);
                            (oNode as IPurifierTreeNode).HasChildren = true;
                        }
                        else
                        {
                            object oNodes;
                            if (((quasanix.purifier_api.tasks.PurifierRunWorkerCompletedEventArgs)args).TryGetParameterValue("Nodes", out oNodes))
                            {
                                foreach (quasanix.purifier.gui.Trees.ProteinsTreePeptideNode peptideNode in (oNodes as List<quasanix.purifier.gui.Trees.ProteinsTreePeptideNode>))
                                {
                                    (oNode as IPurifierTreeNode).AddChildNode(peptideNode);
                                }
                            }
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // The tree may have been dismissed while the nodes were loading.
                        return;
                    }
                    catch (System.Reflection.TargetInvocationException)
                    {
                        // The tree may have been dismissed while the nodes were loading.
                        return;
                    }
                    catch (Exception ex)
                    {
                        quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.ReportException(ex, ms_loggingmonitor.Source_e.SRC_Purifier);
                    }
                    finally
                    {
                        quasanix.purifier_api.progress.PurifierProgressPump.GetDefaultProgressPump().CompleteTask(sender.ProgressJobId);

                        quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.ApplicationMainWindow.IsEnabled = true;
                        quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.UseStandardCursor();
                        quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.ExplorerTreesManager.ResumeTreeLayout(TreeType_e.Proteins);
                    }
                });
            }
        }

        /// <summary>
        /// Loads peptide match nodes
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="args">Arguments</param>
        static void doWork_LoadProteinPeptideMatches(quasanix.purifier_api.tasks.Worker sender, System.ComponentModel.DoWorkEventArgs args)
        {
            try
            {
                using (var progress = new quasanix.purifier_api.progress.PurifierProgressWrapper(sender.ProgressJobId))
                {
                    // NOTE: ONLY get properties that act, and do not write to the winforms tree-nodes (like protein.GetAccession),
                    // as we are not on the main thread
                    quasanix.purifier.gui.Trees.ProteinsTreeProteinNode node = args.Argument as quasanix.purifier.gui.Trees.ProteinsTreeProteinNode;
                    node.Application.UseWaitCursor();

                    var search = node.Search;
                    var protein = node.Protein;

                    var numPeps = protein.GetNumPeptides();
                    var lastPct = 0;
                    var peptideNodes = new List<quasanix.purifier.gui.Trees.ProteinsTreePeptideNode>();

                    if (numPeps.HasValue == true)
                    {
                        progress.UpdateProgressIndeterminate();

                        // grouping keys, in the order in which they were first found
                        List<String> firstPeptideIndex = new List<String>();

                        // grouping key, then the matches in that group
                        var filteredPeptides = new MultiMap<String, quasanix.purifier_api.Peptide.IPurifierPeptide>();

                        // Process stage 1: reduce numPeps number of peptides to unique list of non-duplicate peptides
                        // (and group by distinct type)
                        for (int pepCount = 1; pepCount <= numPeps.Value; pepCount++)
                        {
                            if (progress.IsCancelRequested() == true)
                            {
                                break;
                            }

                            quasanix.purifier_api.Peptide.IPurifierPeptide peptide;
                            ms_protein.DUPLICATE peptideDuplicateType;

                            // Peptides are numbered from 1. Duplicates, including duplicates from
                            // the same query, are dropped before grouping.
                            if (protein.GetPeptide(pepCount, out peptide) && protein.GetPeptideDuplicate(peptide, out peptideDuplicateType))
                            {
                                switch (peptideDuplicateType)
                                {
                                    case ms_protein.DUPLICATE.DUPE_Duplicate:
                                        continue;
                                    case ms_protein.DUPLICATE.DUPE_DuplicateSameQuery:
                                        continue;
                                }

                                var newItem = peptide.GetPeptideGroupingKey();

                                // firstPeptideIndex keeps the order in which each grouping key was
                                // first seen, which is the order the nodes are shown in.
                                if (filteredPeptides.ContainsKey(newItem) == false)
                                {
                                    firstPeptideIndex.Add(newItem);
                                    filteredPeptides.Add(newItem, peptide);
                                }
                                else
                                {
                                    filteredPeptides[newItem].Add(peptide);
                                }
                            }

                            int curPct = (int)((double)pepCount / numPeps.Value * 100);
                            if (curPct != lastPct)
                            {
                                lastPct = curPct;
                                progress.UpdateProgress(1, (Int16)curPct, (Int16)curPct, false,
                                    String.Format("{0} / {1}", pepCount, numPeps.Value));
                            }
                        }

                        // ---- Stage 2.  Filtered peptide list now in multimap and grouped by distinct type.
                        // Now loop through this list and show the best peptide of each group.
                        if (progress.IsCancelRequested() == false)
                        {
                            for (int sortedOrderedArrayListIndex = 0; sortedOrderedArrayListIndex < firstPeptideIndex.Count; sortedOrderedArrayListIndex++)
                            {
                                // Return the best peptide of the group
                                var key = firstPeptideIndex[sortedOrderedArrayListIndex];
                                // Each group shows its highest ion score. On ties,
                                // OrderByDescending keeps the first-seen peptide. The node is
                                // flagged as having duplicates when the group has more than one
                                // member.
                                var oneBestPeptide = filteredPeptides[key].OrderByDescending(pep => pep.IonScore).First();

                                // Create the new peptide node and add it to the protein node
                                // containing the peptide match.
                                peptideNodes.Add(new quasanix.purifier.gui.Trees.ProteinsTreePeptideNode(oneBestPeptide, protein, search, filteredPeptides[key].Count > 1));

                                int curPct = (int)((sortedOrderedArrayListIndex + 1.0) / firstPeptideIndex.Count * 100);
                                if (curPct != lastPct)
                                {
                                    lastPct = curPct;
                                    progress.UpdateProgress(1, (Int16)curPct, (Int16)curPct, false,
                                        String.Format("{0} / {1}", sortedOrderedArrayListIndex, numPeps.Value));
                                }
                            }
                        }
                    }

                    // A cancel at any stage returns false without posting partial nodes.
                    if (progress.IsCancelRequested() == true)
                    {
                        args.Result = false;
                        return;
                    }

                    sender.AddRunWorkerCompletedEventArgsParameters("Nodes", peptideNodes);
                    args.Result = true;
                }
            }
            catch (Exception ex)
            {
                PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.SRC_Purifier, PurifierApiEnvironment.IsLogExceptionStackTrace);
                args.Result = false;
            }
        }

        /// <summary>
        /// Loads duplicate peptide nodes into a given peptide node
        /// </summary>
        /// <param name="node">Peptide node</param>
        static void loadProteinsTreePeptideNodeDuplicates(quasanix.purifier.gui.Trees.ProteinsTreePeptideNode node, bool asynchronous = true)
        {
            node.Application.ExplorerTreesManager.ProteinsTree.SuspendLayout();

            quasanix.purifier_api.tasks.Worker worker = new quasanix.purifier_api.tasks.Worker(true);
            worker.AddRunWorkerCompletedEventArgsParameters("Node", node);
            worker.RunWorkerCompleted += LoadProteinTreePeptideDuplicates_Completed;
            worker.DoWork += doWork_LoadProteinTreePeptideDuplicates;

            node.Application.ApplicationMainWindow.IsEnabled = false;
            node.Application.UseWaitCursor();

            if (asynchronous)
            {
                quasanix.purifier_api.tasks.WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(new quasanix.purifier_api.tasks.WorkerJob(worker, node, 1,
                    quasanix.purifier_api.tasks.TaskNames.TASK_POPULATE_PEPTIDE_DUPLICATE_MATCHES,
                    quasanix.purifier_api.tasks.WorkerJob.ThreadSettings.AllowSilentCancel | quasanix.purifier_api.tasks.WorkerJob.ThreadSettings.ReadOnly));
            }
            else
            {
                // and mark it for an long-wait exemption
                using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                {
                    quasanix.purifier_api.tasks.WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(new quasanix.purifier_api.tasks.WorkerJob(worker, node, 1,
                        quasanix.purifier_api.tasks.TaskNames.TASK_POPULATE_PEPTIDE_DUPLICATE_MATCHES,
                        quasanix.purifier_api.tasks.WorkerJob.ThreadSettings.AllowSilentCancel));
                }
            }
        }

        static void doWork_LoadProteinTreePeptideDuplicates(quasanix.purifier_api.tasks.Worker sender, System.ComponentModel.DoWorkEventArgs args)
        {
            using (var progress = new quasanix.purifier_api.progress.PurifierProgressWrapper(sender.ProgressJobId))
            {
                quasanix.purifier.gui.Trees.ProteinsTreePeptideNode node = args.Argument as quasanix.purifier.gui.Trees.ProteinsTreePeptideNode;
                node.Application.InvokeOnUIThread(() =>
                {
                    node.Application.UseWaitCursor();
                });

                if (node.Protein != null)
                {
                    List<quasanix.purifier.gui.Trees.ProteinsTreePeptideNode> nodes = new List<quasanix.purifier.gui.Trees.ProteinsTreePeptideNode>();

                    var numPeps = node.Protein.GetNumPeptides();
                    if (numPeps.HasValue == true)
                    {
                        var groupKey = node.Peptide.GetPeptideGroupingKey();
                        int lastPct = 0;

                        for (int index = 1; index <= numPeps.Value; index++)
                        {
                            quasanix.purifier_api.Peptide.IPurifierPeptide currentPeptide = null;

                            if (progress.IsCancelRequested())
                            {
                                args.Result = false;
                                return;
                            }

                            // other queries matching the same peptide grouping are the duplicates
                            if (node.Protein.GetPeptide(index, out currentPeptide) &&
                                node.Peptide.Query != currentPeptide.Query &&
                                groupKey == currentPeptide.GetPeptideGroupingKey())
                            {
                                nodes.Add(new quasanix.purifier.gui.Trees.ProteinsTreePeptideNode(currentPeptide, node.Protein, node.Search, false));
                            }

                            int curPct = (int)((double)index / numPeps.Value * 100);
                            if (lastPct != curPct)
                            {
                                lastPct = curPct;
                                progress.UpdateProgress(1, (Int16)curPct);
                            }
                        }

                        args.Result = true;
                        sender.AddRunWorkerCompletedEventArgsParameters("Nodes", nodes);
                    }
                    else
                    {
                        args.Result = false;
                    }
                }
                else
                {
                    args.Result = false;
                }
            }
        }

        static void LoadProteinTreePeptideDuplicates_Completed(quasanix.purifier_api.tasks.Worker sender, System.ComponentModel.RunWorkerCompletedEventArgs args)
        {
            try
            {
                object oNode;
                // A null Result skips the UI update. The finally block still re-enables the
                // application and resumes the layout.
                if (args.Result != null && ((quasanix.purifier_api.tasks.PurifierRunWorkerCompletedEventArgs)args).TryGetParameterValue("Node", out oNode))
                {
                    (oNode as IPurifierTreeNode).Application.InvokeOnUIThread(() =>
                    {
                        if (!(bool)args.Result)
                        {
                            (oNode as IPurifierTreeNode).ClearChildNodes(true);
                            (oNode as IPurifierTreeNode).HasChildren = true;
                        }
                        else
                        {
                            object oNodes;
                            if (((quasanix.purifier_api.tasks.PurifierRunWorkerCompletedEventArgs)args).TryGetParameterValue("Nodes", out oNodes))
                            {
                                foreach (quasanix.purifier.gui.Trees.ProteinsTreePeptideNode child in (oNodes as List<quasanix.purifier.gui.Trees.ProteinsTreePeptideNode>))
                                {
                                    (oNode as IPurifierTreeNode).AddChildNode(child);
                                }
                            }
                        }

                        quasanix.purifier_api.progress.PurifierProgressPump.GetDefaultProgressPump().CompleteTask(sender.ProgressJobId);
                    });
                }
            }
            finally
            {
                quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.SetIsEnabled(true);
                quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.UseStandardCursor();
                quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.InvokeOnUIThread(() =>
                {
                    quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.ExplorerTreesManager.ResumeTreeLayout(TreeType_e.Proteins);
                });
            }
        }

        /// <summary>
        /// Loads unassigned list node with peptide nodes
        /// </summary>
        /// <param name="node">Unassigned list node</param>
        static void loadProteinsTreeUnassignedListNodes(quasanix.purifier.gui.Trees.ProteinsTreeUnassignedNode node)
        {
            int? matchCount = node.Search.PeptidesManager.NumberOfUnassigned;
            // A null or zero count adds nothing and shows no progress.
            if (matchCount != null && matchCount > 0)
            {
                using (new WFHLongWaitHelper(node.Application))
                {
                    Int16 lastPct = 0;
                    using (quasanix.purifier_api.progress.PurifierProgressWrapper progress = new quasanix.purifier_api.progress.PurifierProgressWrapper(1, "Populating unassigned peptides", true))
                    {
                        var treeviewControl = node.Application.ExplorerTreesManager.GetWinFormsTree(TreeType_e.Proteins);

                        if (treeviewControl != null)
                        {
                            treeviewControl.BeginUpdate();
                        }
                        node.Application.ExplorerTreesManager.SuspendTreeLayout(TreeType_e.Proteins);

                        for (int index = 1; index <= matchCount; index++)
                        {
                            if (progress.IsCancelRequested() == true)
                            {
                                // On cancel, partial children are removed and the node stays
                                // expandable so it can be loaded again.
                                node.ClearChildNodes(true);
                                node.HasChildren = true;
                                break;
                            }

                            int firstLevel;
                            int secondLevel;

                            // firstLevel is none, seqeuence, or protein, but never one of the unassigned
                            if (node.Search.PeptidesManager.GetUnassigned(index, out firstLevel, out secondLevel) == true)
                            {
                                quasanix.purifier_api.Peptide.IPurifierPeptide matchPeptide;
                                // A match without a peptide still gets an empty query node when
                                // its peak list index can be found, or in independent multifile
                                // projects. Otherwise nothing is added for it.
                                if (node.Search.PeptidesManager.GetPurifierPeptide(firstLevel, secondLevel, out matchPeptide))
                                {
                                    node.AddChildNode(new quasanix.purifier.gui.Trees.ProteinsTreePeptideNode(matchPeptide, null, node.Search)
                                    {
                                        Bold = node.Search.PeptidesManager.IsUnassignedBold(index).Value
                                    });
                                }
                                else
                                {
                                    Tuple<int, int> query;
                                    if (node.Search.PeptidesManager.GetQueryPeakListIndex(firstLevel, out query))
                                    {
                                        node.AddChildNode(new quasanix.purifier.gui.Trees.ProteinsTreeEmptyQueryNode(firstLevel, query.Item1, query.Item2, node.Search));
                                    }
                                    else if (node.Search.ProjectManager.IsIndependentMultifile)
                                    {
                                        node.AddChildNode(new quasanix.purifier.gui.Trees.ProteinsTreeEmptyQueryNode(firstLevel, node.Search.GetQueryProjectIndex(firstLevel).Value, node.Search));
                                    }
                                }
                            }

                            // For example, entry 5 of 40 gives 12 percent. Progress is sent only
                            // when the whole percentage rises.
                            Int16 curPct = (Int16)((double)index / matchCount.Value * 100);
                            if (curPct > lastPct)
                            {
                                lastPct = curPct;
                                progress.UpdateProgress(1, curPct);
                            }
                        }

                        if (treeviewControl != null)
                        {
                            treeviewControl.CallEndUpdate();
                        }
                        node.Application.ExplorerTreesManager.ResumeTreeLayout(TreeType_e.Proteins);
                    }
                }
            }
        }

        /// <summary>
        /// Should the OK in the format options dialog, we need to
        /// work out where the changes lie (e.g. we may need to do
        /// some other tasks first - like quantify), then process
        /// the down stream tasks: load new quant in a modal way,
        /// and the search asynchronously.
        /// </summary>
        /// <param name="document"></param>
        static void updateSearchFormatOptions(quasanix.purifier.gui.Lib.GUIProjectDocument document)
        {
            var docUpdateFormatOptionsHandler = new System.Action(() => DoUpdateSearchFormatOptions(document));

            // The format options dialog is always shown on the UI thread. The RunActionOnUIThread
            // call is used when the caller is on another thread.
            if (GUIUtils.IsUIThread)
            {
                docUpdateFormatOptionsHandler();
            }
            else
            {
                RunOnUIThread<Boolean>.RunActionOnUIThread(document.Application, docUpdateFormatOptionsHandler, false);
            }
        }

        private static void DoUpdateSearchFormatOptions(quasanix.purifier.gui.Lib.GUIProjectDocument document)
        {
            document.Application.ExplorerTreesManager.ProteinsTree.ClearNodesSelection();
            quasanix.purifier.gui.Dialogs.FormatOptionsDlg fod = new quasanix.purifier.gui.Dialogs.FormatOptionsDlg();
            fod.Owner = document.Application.ApplicationMainWindow;
            fod.SetDisplayOptions(document.ProjectManager.LoadedSearch.SearchDisplaySettings, document.ProjectManager.LoadedSearch);
            fod.SetQuantitationOptions(document.ProjectManager.LoadedSearch);

            if (fod.BusyShowDialog() == true)
            {
                // Closing the dialog with OK but no blue or quantitation change leaves everything
                // untouched.
                if (fod.BlueChanges != quasanix.purifier.gui.Dialogs.FormatOptionsBluePanel.FormatOptionsChanges_e.NO_CHANGES || fod.IsQuantMethodChanged == true)
                {
                    bool hasQuantDataChanges = false;

                    // has the actual method changed (only use if yellow parameters are visible)
                    // safe to name this for all paths through the code because IsQuantMethodChanged is also false if 
                    // the invisible yellow options are never made visible
                    var isQuantMethodChanged = fod.IsQuantMethodChanged;

                    quasanix.msparser.ms_quant_method oldQM = null;
                    quasanix.msparser.ms_quant_method newQM = null;
                    quasanix.msparser.ms_quant_configfile ms1OldQuantSettings = null;
                    quasanix.purifier_api.Utils.PurifierNumberRanges oldRangesIfMS1Quant = null;
                    quasanix.purifier_api.Utils.PurifierNumberRanges newRangesIfMS1Quant = null;

                    if (fod.YellowOptionsVisibility == System.Windows.Visibility.Visible)
                    {
                        if (document.ProjectManager.LoadedSearch.QuantitationResults != null && document.ProjectManager.LoadedSearch.QuantitationResults.Loaded)
                        {
                            // As soon as a search has quantitation results in memory, either
                            // use its quant method - because the loaded results belong to a new quant method
                            // used by Quant Toolbox, or a revised one using MS2 technique.
                            // For an MS2 technique, always start from their quant method:
                            // for MS2, if the user is switching between different formulae,
                            // or discoverying for the first time the MS2 option (having
                            // switched into Quant Toolbox), they need to always try and
                            // have all the selected quantification techniques working on what
                            // they presently see in the quant method.
                            if (document.ProjectManager.LoadedSearch.QuantitationResults != null && document.ProjectManager.LoadedSearch.QuantitationResults.IsNewReport)
                            {
                                oldQM = document.ProjectManager.LoadedSearch.QuantitationResults.GetQuantitationMethod();
                            }
                            else if (document.ProjectManager.LoadedSearch.QuantitationResults.GetQuantitationMethod() != null)
                            {
                                oldQM = document.ProjectManager.LoadedSearch.QuantitationResults.GetQuantitationMethod();
                            }
                            else if (document.ProjectManager.LoadedSearch.TryGetStoredMS1QuantitationSettings(out ms1OldQuantSettings))
                            {
                                oldQM = ms1OldQuantSettings.getMethodByNumber(0);
                            }

                        }
                        else
                        {
                            oldQM = document.LoadedSearch.QuantitationMethod;
                        }
                        newQM = fod.yellowOptions_.GetUpdatedQuantitationMethod();

                        oldRangesIfMS1Quant = document.ProjectManager.LoadedSearch.QuantitationResults != null ? document.ProjectManager.LoadedSearch.QuantitationResults.QuantifiedRange : fod.yellowOptions_.QuantitationRange;
                        // For non-toolbox (product) the oldRanges and newRangesIfMS1Quant are always the same due to user choice
                        // in the loadsearchdlg. In quant toolbox, after a quantification method change (which need a recalc)
                        // and the new quant method needs the full range of spectra, so set these to be the same too.
                        newRangesIfMS1Quant = fod.yellowOptions_.QuantitationRange;

                        // Requantitation is considered only when both methods exist. The loaded
                        // results are passed only when they really are loaded.
                        hasQuantDataChanges = oldQM != null && newQM != null && MsParserExtensionMethods.DoChangesRequireMSQuantLibRequantitation(oldQM, newQM,
                            document.ProjectManager.LoadedSearch.SearchDisplaySettings, fod.BlueOptions, oldRangesIfMS1Quant, newRangesIfMS1Quant, 
                            document.ProjectManager.LoadedSearch.QuantitationResults != null && document.ProjectManager.LoadedSearch.QuantitationResults.Loaded ? document.ProjectManager.LoadedSearch.QuantitationResults : null);

                        // Without Distiller quantitation data for this task, a recalculation is
                        // never attempted.
                        if (hasQuantDataChanges == true && document.ProjectManager.DistillerData.getQuantForSearch(document.LoadedSearch.TaskId) == null)
                        {
                            // For safety, set it false again - as a rule one cannot do MS2 recalculate quant. since
                            // an amount of work appears to have been performed by Distiller to get the qRes
                            hasQuantDataChanges = false;
                        }

                        if (hasQuantDataChanges == true && oldQM != null && document.ProjectManager.LoadedSearch.QuantitationResults != null && document.ProjectManager.LoadedSearch.QuantitationResults.Loaded == true)
                        {
                            document.ProjectManager.LoadedSearch.StoreExistingQuantDetails(oldQM, 
                                MsParserExtensionMethods.DoChangesRequireLFQTimeAlignment(oldQM, newQM, document.ProjectManager.LoadedSearch.SearchDisplaySettings, fod.BlueOptions, 
                                oldRangesIfMS1Quant, newRangesIfMS1Quant,
                                document.ProjectManager.LoadedSearch.QuantitationResults != null && document.ProjectManager.LoadedSearch.QuantitationResults.Loaded ? document.ProjectManager.LoadedSearch.QuantitationResults : null));
                        }
                    }

                    // The && binds tighter than ||. This branch runs for an unassigned-only
                    // change, or for no blue change with an unchanged method.
                    if (fod.BlueChanges == quasanix.purifier.gui.Dialogs.FormatOptionsBluePanel.FormatOptionsChanges_e.LOAD_UNASSIGNED_ONLY || fod.BlueChanges == quasanix.purifier.gui.Dialogs.FormatOptionsBluePanel.FormatOptionsChanges_e.NO_CHANGES &&
                        isQuantMethodChanged == false)
                    {
                        // Only thing different when none is that drop-down may of been changed
                        if (fod.BlueChanges == quasanix.purifier.gui.Dialogs.FormatOptionsBluePanel.FormatOptionsChanges_e.LOAD_UNASSIGNED_ONLY)
                        {
                            if (fod.BlueOptions.IsLoadUnassigned)
                            {
                                document.LoadUnassignedList();
                            }
                            else
                            {
                                document.UnloadUnassignedList();
                            }
                        }

                        // Since this is the 'no recalc method' path there were no blue changes,
                        // only unassigned being enabled/disabled, so there is nothing to do, except
                        // change the loaded quant method, just being for tracking purposes only
                        if (isQuantMethodChanged == true)
                        {
                            document.LoadedSearch.StoreUpdatedQuantitationMethod(newQM);

                            // A missing or different new range falls back to the range already
                            // quantified.
                            if (newRangesIfMS1Quant == null || !newRangesIfMS1Quant.Equals(oldRangesIfMS1Quant))
                            {
                                newRangesIfMS1Quant = oldRangesIfMS1Quant;
                            }

                            if (document.LoadedSearch.QuantitationResults != null && document.LoadedSearch.QuantitationResults.Loaded == true)
                            {
                                // with no blue changes, MS2 and MS1 both cannot do simple loaded search - they need to recalc
                                if (hasQuantDataChanges == true)
                                {
                                    if (PurifierApiEnvironment.IsQuantitationToolbox == true)
                                    {
                                        // If the recalculation is declined, the previous method is
                                        // restored and the stored updated method is removed.
                                        if (document.QuestionRecalcQuantitation(newRangesIfMS1Quant, newQM) != MessageBoxResult.OK)
                                        {
                                            document.LoadedSearch.QuantitationMethod = oldQM;
                                            document.LoadedSearch.DeleteDynamicField(DynamicFieldNames.UPDATEDQUANTMETHOD);
                                            return;
                                        }

                                        document.LoadedSearch.QuantitationResults.IsDelete = true;
                                        document.Application.ProteinQuantitationTable.CurrentSearch = null;
                                        document.Application.PeptideQuantitationTable.Search = null;

                                        // Request a recalc
                                        document.DoMS1Quantitation(newRangesIfMS1Quant);

                                        return;
                                    }
                                    else
                                    {
                                        document.Application.DisplayWarningMessage(quasanix.purifier_api.errors.ErrorCodes_e.ERROR_M_SETTINGS_CHANGE_QUANT_NEEDS_RELOAD.GetErrorString());
                                    }
                                }

                                else if (document.LoadedSearch.QuantitationResults.Loaded == true)
                                {
                                    // Resettings the key method parameters will still need to unload the quant, and
                                    // start again with new parameters.
                                    using (new WFHLongWaitHelper(quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication))
                                    {
                                        using (new WaitCursor())
                                        {
                                            if (isQuantMethodChanged == true)
                                            {
                                                // Was already unloaded when quant method was chnaged, but
                                                // load was cancelled.
                                                document.LoadedSearch.QuantitationResults.ClearAllUserPeptideSelections();
                                            }

                                            // Unchanged MS1 results are unloaded partially.
                                            // Everything else is unloaded fully.
                                            bool fullReload = true;
                                            if (document.LoadedSearch.QuantitationResults.IsMS1Quantitation == true && document.LoadedSearch.QuantitationResults.IsChanged == false)
                                            {
                                                fullReload = false;
                                            }

                                            document.LoadedSearch.QuantitationResults.Unload(fullReload);

                                            if (document.ReloadQuantitationResultsAfterDisplayChange(newRangesIfMS1Quant) == false)
                                            {
                                                // so have to error check here
                                                if (document.LoadedSearch.QuantitationResults != null && document.LoadedSearch.QuantitationResults.MsParserQuantitationResults != null)
                                                {
                                                    document.Application.InvokeOnUIThread(() =>
                                                    {
                                                        quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.DisplayWarningMessage(((ms_errors)document.LoadedSearch.QuantitationResults.MsParserQuantitationResults).getLastErrorString());
                                                    });
                                                }
                                            }

                                            // The protein table is detached from both tables and
                                            // then re-attached, so it rebuilds against the
                                            // reloaded quantitation.
                                            document.Application.ProteinQuantitationTable.CurrentSearch = null;
                                            document.Application.PeptideQuantitationTable.Search = null;
                                            document.Application.ProteinQuantitationTable.CurrentSearch = document.LoadedSearch;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (document.LoadedSearch.QuantitationResults != null && document.LoadedSearch.IsDelete == false && document.LoadedSearch.QuantitationResults.Loaded)
                        {
                            if (document.LoadedSearch.QuantitationResults.IsMS1Quantitation)
                            {
                                // Outside the Quant Toolbox, an MS1 change that needs
                                // requantitation is refused. The user is warned, and the results
                                // are marked for deletion so the next load skips them.
                                if (quasanix.purifier_api.internalclasses.PurifierApiEnvironment.IsQuantitationToolbox || hasQuantDataChanges == false)
                                {
                                    document.LoadedSearch.StoreUpdatedQuantitationMethod(newQM);

                                    if (hasQuantDataChanges == true)
                                    {
                                        document.MS1QuantReloadSettings = GUIProjectDocument.MS1QuantReloadOptions_e.RecalcQuant;

                                        if (newRangesIfMS1Quant == null || !newRangesIfMS1Quant.Equals(oldRangesIfMS1Quant))
                                        {
                                            newRangesIfMS1Quant = oldRangesIfMS1Quant;
                                        }
                                    }
                                    else
                                    {
                                        document.MS1QuantReloadSettings = GUIProjectDocument.MS1QuantReloadOptions_e.ReloadQuant;

                                        // A plain reload uses the stored quantified range, so no
                                        // new range is passed on.
                                        newRangesIfMS1Quant = null;
                                    }

                                    // It is therefore not a document object level setting
                                    document.ProjectManager.LoadedSearch.SetDynamicFieldValue(DynamicFieldNames.ISLOADQUANT, true);
                                }
                                else if (hasQuantDataChanges == true)
                                {
                                    document.Application.DisplayWarningMessage(quasanix.purifier_api.errors.ErrorCodes_e.ERROR_M_SETTINGS_CHANGE_QUANT_NEEDS_RELOAD.GetErrorString());

                                    // So next load doesn't attempt to reload the quantitation
                                    document.LoadedSearch.QuantitationResults.IsDelete = true;
                                    document.MS1QuantReloadSettings = GUIProjectDocument.MS1QuantReloadOptions_e.None;
                                }
                                else
                                {
                                    document.MS1QuantReloadSettings = GUIProjectDocument.MS1QuantReloadOptions_e.None;
                                }
                            }
                            else if (quasanix.purifier_api.internalclasses.PurifierApiEnvironment.IsQuantitationToolbox || hasQuantDataChanges == false)
                            {
                                document.LoadedSearch.StoreUpdatedQuantitationMethod(newQM);
                            }
                        }
                        // At the loading of a search stage, before reloadQuantitation
                        // is called, the currentQuant appears uninitialised, IsLoaded false, and there's no data in it.
                        else
                        {
                            if (document.LoadedSearch.QuantitationMethod != null && isQuantMethodChanged == true)
                            {
                                if (quasanix.purifier_api.internalclasses.PurifierApiEnvironment.IsQuantitationToolbox)
                                {
                                    document.LoadedSearch.StoreUpdatedQuantitationMethod(newQM);
                                }
                            }
                        }

                        if (document.QuestionUpdateFormatOptions(hasQuantDataChanges) == MessageBoxResult.OK)
                        {
                            // usePercolatorData is true exactly when the Percolator setting
                            // differs between the old and new display settings.
                            var usePercolatorData = !(document.ProjectManager.LoadedSearch.SearchDisplaySettings.IsPercolator == fod.BlueOptions.IsPercolator);

                            document.ProjectManager.LoadedSearch.SearchDisplaySettings = fod.BlueOptions;

                            // The quant results need to be cleared if going between 
                            // MS2 to MS1 and also the reverse.
                            document.LoadedSearch.SetDynamicFieldValue(DynamicFieldNames.ISLOADQUANT,
                                document.ProjectManager.LoadedSearch.QuantitationResults != null && document.ProjectManager.LoadedSearch.QuantitationResults.Loaded &&
                                (document.MS1QuantReloadSettings == GUIProjectDocument.MS1QuantReloadOptions_e.ReloadQuant || document.LoadedSearch.QuantitationMethod.IsMS2QuantMethod()));

                            // Set before the recalc
                            if (newRangesIfMS1Quant != null && document.LoadedSearch.QuantitationMethod.IsMS1QuantMethod())
                            {
                                document.SetDynamicFieldValue(DynamicFieldNames.MS1QUANTRANGES, newRangesIfMS1Quant);
                            }

                            using (new WFHLongWaitHelper(document.Application))
                            {
                                using (WaitCursor wc = new WaitCursor(document.Application))
                                {
                                    var doMS1Reset = false;
                                    if (document.ProjectManager.LoadedSearch.QuantitationResults != null)
                                    {
                                        // If the change is a method switch between MS1 and MS2, the modifed search has a different
                                        // length of ratio pairs (even if the QuantitationMethod pair number defs are the same): this means:
                                        // 1) no clear-down can occur of stale data to a modified search: the old data is discarded
                                        // 2) the MSQuantResults will always have a different number of methods in this switch
                                        // situation, and new results should be used.
                                        doMS1Reset = !document.ProjectManager.LoadedSearch.QuantitationResults.IsMS1Quantitation;
                                    }

                                    if (document.LoadedSearch.QuantitationResults != null && document.LoadedSearch.QuantitationResults.Loaded)
                                    {
                                        if (isQuantMethodChanged == true)
                                        {
                                            document.LoadedSearch.QuantitationResults.ClearAllUserPeptideSelections();
                                        }

                                        // A full reload's performed afterwards, so negate any complexity first.
                                        document.LoadedSearch.QuantitationResults.Unload(true);
                                    }

                                    // Can stay loaded, but its internal overrides have to be cleared, and re-calculated.
                                    if (document.ProjectManager.LoadedSearch.Loaded)
                                    {
                                        document.ProjectManager.LoadedSearch.PrepareForReload(usePercolatorData);
                                    }

                                    // The hidden and modified peptidesets need to be Unloaded, because the LoadedSearch is still "Loaded", so the search would be
                                    // partially loaded otherwise.
                                    document.ProjectManager.LoadedSearch.Unload(document.ProjectManager.LoadedSearch.Loaded);

                                    if (doMS1Reset == true)
                                    {
                                        if (document.Application.ProteinQuantitationTable != null)
                                        {
                                            document.Application.ProteinQuantitationTable.CurrentSearch = null;
                                        }

                                        if (document.Application.PeptideQuantitationTable != null)
                                        {
                                            document.Application.PeptideQuantitationTable.Search = null;
                                        }
                                    }
                                }
                            }

                            using (new WFHLongWaitHelper(quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication))
                            {
                                using (WaitCursor wc = new WaitCursor(quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication))
                                {
                                    // The reload blocks until finished, so the wait cursor and
                                    // long-wait scopes cover all of it.
                                    loadSearch(document, document.ProjectManager.LoadedSearch, false);
                                }
                            }
                        }
                        else
                        {
                            quasanix.purifier_api.errors.ErrorCodes_e.ERROR_M_FORMATOPT_CANCELLED.LogMessage(ms_loggingmonitor.Source_e.SRC_Purifier);
                        }
                    }
                }
            }
        }

        static bool setQuantTableSearchOnUIThread(params object[] parameters)
        {
            quasanix.purifier.gui.Lib.GUIProjectDocument document = parameters[0] as quasanix.purifier.gui.Lib.GUIProjectDocument;

            using (new WaitCursor())
            {
                document.Application.ProteinQuantitationTable.CurrentSearch = null;
                document.Application.PeptideQuantitationTable.Search = null;
                document.Application.ProteinQuantitationTable.CurrentSearch = document.LoadedSearch;
            }

            return true;
        }

        static void digestProtein(quasanix.purifier.gui.Lib.GUIProjectDocument document)
        {
            if (!document.IsClosed)
            {
                quasanix.purifier_api.distillerdata.DigestT newDigest = new quasanix.purifier_api.distillerdata.DigestT(document.ProjectManager.DistillerData.DigestPrefs);

                quasanix.purifier.gui.Dialogs.DigestSequenceDlg dlg = new quasanix.purifier.gui.Dialogs.DigestSequenceDlg();
                dlg.Owner = quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.ApplicationMainWindow;
                dlg.Digest = newDigest;
                dlg.MascotServer = document.ProjectManager.DistillerData.DefaultMascotServer;
                dlg.Document = document;

                if (dlg.BusyShowDialog() == true)
                {
                    // The dialog's values are copied into the new object seeded from
                    // preferences. It is shown and added only on OK, and the document is then
                    // marked modified.
                    newDigest.CopyFrom(dlg.Digest);

                    newDigest.Show = true;

                    document.ProjectManager.DistillerData.Digests.AddDigest(newDigest);

                    document.MarkAsModified();
                }
            }
        }

        static void fragmentPeptide(quasanix.purifier.gui.Lib.GUIProjectDocument document)
        {
            if (!document.IsClosed)
            {
                quasanix.purifier_api.distillerdata.FragmentT newFragmentation = new quasanix.purifier_api.distillerdata.FragmentT(document.ProjectManager.DistillerData.FragmentationPrefs);

                quasanix.purifier.gui.Dialogs.FragmentPeptideDlg dlg = new quasanix.purifier.gui.Dialogs.FragmentPeptideDlg();
                dlg.Owner = quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.ApplicationMainWindow;
                dlg.Fragmentation = newFragmentation;
                dlg.MascotServer = document.ProjectManager.DistillerData.DefaultMascotServer;
                dlg.Document = document;

                if (dlg.BusyShowDialog() == true)
                {
                    newFragmentation.CopyFrom(dlg.Fragmentation);

                    newFragmentation.Show = true;

                    document.ProjectManager.DistillerData.Fragmentations.AddFragmentation(newFragmentation);

                    document.MarkAsModified();
                }
            }
        }

        static void setupSequenceTagStartMenuItems(quasanix.purifier.gui.Lib.GUIProjectDocument document, ContextMenu menu, quasanix.purifier.gui.ScanView.ScanViewAxWrapper scanViewer, AxScanViewLib._IScanViewerEvents_ItemRClickEvent e)
        {
            // only on the search toolbox
            if (PurifierApiEnvironment.IsSearchToolbox)
            {
                mdroapi.IPeakList peaklist;
                int precursorNumber;

                // If the viewer is not a ScanViewerPane, or has no peak list for the pane, the
                // clicked COM item is used as the peak list with precursor 1.
                if (!(scanViewer is quasanix.purifier.gui.ScanView.ScanViewerPane) || !(scanViewer as quasanix.purifier.gui.ScanView.ScanViewerPane).TryGetPanePeakLists(e.pane, out peaklist, out precursorNumber))
                {
                    peaklist = e.iUnk as mdroapi.IPeakList;
                    precursorNumber = 1;
                }

                try
                {
                    int indexOfPeaklist = -1;

                    mdroapi.PeakListCollection peaklists = document.ProjectManager.GetProject(document.ActiveProjectIndex).HasPeaklists == true ? document.ProjectManager.GetProject(document.ActiveProjectIndex).MdroPeakListCollection : null;
                    if (peaklists != null)
                    {
                        // check if the peaklist with which the menu was clicked belongs to the loaded search
                        int? foundIndex = peaklists.IndexOf(peaklist);

                        if (foundIndex != null)
                        {
                            indexOfPeaklist = foundIndex.Value;
                        }
                    }

                    // The menu is only extended for peak lists found in the active project's
                    // collection. A click on any other peak list adds no items.
                    if (indexOfPeaklist == -1)
                    {
                        return;
                    }

                    // get the current peak list
                    var smartPeaklist = new quasanix.purifier_api.PeakList(peaklist, indexOfPeaklist, precursorNumber);

                    // get the precursor from the peak list object
                    var peak = peaklist.Peaks[e.iD];

                    // try to start as many sequence tags as we have charge states
                    if (smartPeaklist.PrecursorCharge != 0)
                    {
                        Tolerance peptideTol = document.ProjectManager.DistillerData.DenovoTagPrefs.Parameters.GetPeptideTolerance();
                        foreach (int charge in smartPeaklist.PrecursorChargeList)
                        {
                            try
                            {
                                // Both values are relative masses derived from m/z and charge. For
                                // example, m/z 500.5 at charge 2 gives a mass near 999, while the
                                // clicked peak's m/z uses that peak's own charge.
                                double mrR = CalcMass.CalcRelMassFromMZ(smartPeaklist.PrecursorMZRatio, charge);
                                double mrP = CalcMass.CalcRelMassFromMZ(peak.MZRatio, peak.Charge);
                                // The tuple is read back by position in startSequenceTag_Clicked,
                                // so the item order here and there must stay the same.
                                var applyToVariable = new Tuple<quasanix.purifier.gui.Lib.GUIProjectDocument, quasanix.purifier.gui.ScanView.ScanViewerPane, AxScanViewLib._IScanViewerEvents_ItemRClickEvent, int, int, quasanix.purifier_api.PeakList>
                                    (document, scanViewer as quasanix.purifier.gui.ScanView.ScanViewerPane, e, charge, precursorNumber, smartPeaklist);

                                // create the menu item
                                string header = String.Format(quasanix.purifier.gui.resources.ScanView.IDM_START_SEQUENCE_TAG, (peaklist.PrecursorList.Length > 1 ? $" {charge.FormatChargeState()}" : String.Empty));

                                // An item is enabled only if the peak's charge does not exceed the
                                // precursor charge. The peak mass must also be within the peptide
                                // tolerance of the precursor mass, or below it.
                                bool menuItemEnabled = (peak.Charge <= charge);
                                menuItemEnabled &= (peptideTol.Check(mrR, mrP) || mrP < mrR);

                                // insert all the context menu items for the de novo tabs, do not refresh parent menu in menu item's click
                                var menuItem = new MenuItem
                                {
                                    Header = header,
                                    IsEnabled = menuItemEnabled,
                                    CommandParameter = applyToVariable
                                };
                                menuItem.Click += STBDelegates.startSequenceTag_Clicked;
                                menu.Items.Add(menuItem);
                            }
                            catch
                            {
                                // the mass calculation can fail on a particular scan; skip this charge state
                            }
                        }
                    }
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    // there was no peak list info to display, so do nothing
                }
            }
        }

        /// <summary>
        /// Performs a start sequence tag menu item click, called from the context menu
        /// for a scanview intensity plot.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void startSequenceTag_Clicked(object sender, System.Windows.RoutedEventArgs e)
        {
            var itemParameter = (sender as MenuItem).CommandParameter as Tuple<
                quasanix.purifier.gui.Lib.GUIProjectDocument,
                quasanix.purifier.gui.ScanView.ScanViewerPane,
                AxScanViewLib._IScanViewerEvents_ItemRClickEvent,
                int, int,
                quasanix.purifier_api.PeakList>;

            IProject owner = itemParameter.Item1.ProjectManager.GetProject(itemParameter.Item1.ActiveProjectIndex);

            quasanix.purifier_api.sequencetags.ms_sequencetag sequenceTag;
            // Item6 is the peak list, Item3.iD is the clicked peak and Item4 is the charge. On
            // failure the sequence tag collection's error is reported.
            if (owner.SequenceTags.AddNewSequenceTag(itemParameter.Item6,
                itemParameter.Item3.iD, itemParameter.Item4, out sequenceTag))
            {
                // It's possible that one was created
                // Focus only on second tab, sequenceTags
                ((DevExpress.Xpf.Docking.BaseLayoutItem)itemParameter.Item2.LayoutPanel).IsActive = true;
            }
            else
            {
                quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.ReportError(owner.SequenceTags);
            }
        }

        /// <summary>
        /// This method handler is attached to the ScanViewAx wrapper to forward left clicks to the ScanViewerPane
        /// so that it can increment its sequence tag model.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="scanViewer"></param>
        /// <param name="e"></param>
        static void updateSequenceTagAfterLeftClick(quasanix.purifier.gui.Lib.GUIProjectDocument document, quasanix.purifier.gui.ScanView.ScanViewAxWrapper scanViewer, AxScanViewLib._IScanViewerEvents_ItemLClickEvent e)
        {
            if (PurifierApiEnvironment.IsSearchToolbox)
            {
                if (scanViewer is quasanix.purifier.gui.ScanView.ScanViewerPane)
                {
                    (scanViewer as quasanix.purifier.gui.ScanView.ScanViewerPane).GetRoverLibManagersForPane(e.pane).UpdateSequenceTag();
                }
            }
        }

        static async void deNovoUnassigned(quasanix.purifier.gui.Lib.GUIProjectDocument document)
        {
            using (new quasanix.purifier.gui.Utilities.ApplicationBusyLock())
            {
                try
                {
                    if (document != null && !document.IsClosed && document.ProjectManager.GetProject(1).HasPeaklists)
                    {
                        using (var progress2 = new quasanix.purifier.gui.Lib.PurifierRedirectingProgressWrapper(document.ProjectManager.GetNumberOfProjects(), quasanix.purifier.gui.resources.Purifier.IDH_DENOVO,
                            quasanix.purifier_api.tasks.TaskNames.TASK_DENOVO_PEAKLISTS.ToResourceMessage(),
                            true, true, document.Application,
                            quasanix.purifier_api.tasks.TaskNames.TASK_LOADPEAKLISTS.ToResourceMessage(), quasanix.purifier_api.tasks.TaskNames.TASK_OPENINGDATASOURCES.ToResourceMessage()))
                        {
                            // We are only handling the part of the progress finish nearly at the end, so
                            // redirect the progress step count to only the last phase's progress
                            progress2.ShowSecondaryProgress = false;
                            // The redirecting wrapper is sized by project count, and each
                            // project's own 1000-step progress is folded into it by the document's
                            // adjustment handler.
                            progress2.AdjustChildTotalPercentageHandler = document.AdjustMultifileDenovoTotalPercentageCompleted;

                            quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.SetIsEnabled(false);

                            bool isFirstTimeAll = false;

                            var processedProjects = new Dictionary<quasanix.purifier_api.IProject, bool>();
                            var loadedProjectIndex = document.ActiveProjectIndex;
                            var iProjectIndex = loadedProjectIndex;

                            int processedCount = 0;
                            // DENOVOPROJECTSCOMPLETED is published after every project so the
                            // document can report overall progress. The finally block removes it
                            // on every exit path.
                            document.SetDynamicFieldValue(DynamicFieldNames.DENOVOPROJECTSCOMPLETED, processedCount);

                            // The loop starts at the project shown in the GUI and then moves to
                            // the lowest-numbered project not yet processed. It ends only when
                            // every project is recorded in processedProjects.
                            while (!isFirstTimeAll)
                            {
                                using (var progress = new quasanix.purifier_api.progress.PurifierProgressWrapper(1000, quasanix.purifier_api.tasks.TaskNames.TASK_DENOVO_PEAKLISTS, true))
                                {
                                    // Otherwise there will be discrepancies between the project tiled panel on a following search load stage
                                    if (!document.ProjectManager.GetProject(iProjectIndex).HasPeaklists)
                                    {
                                        processedProjects[document.ProjectManager.GetProject(iProjectIndex)] = true;
                                        isFirstTimeAll = processedProjects.Count == document.ProjectManager.GetNumberOfProjects();
                                        for (int remainingProject = 1; remainingProject <= document.ProjectManager.GetNumberOfProjects(); remainingProject++)
                                        {
                                            if (!processedProjects.ContainsKey(document.ProjectManager.GetProject(remainingProject)))
                                            {
                                                iProjectIndex = remainingProject;
                                                break;
                                            }
                                        }
                                        continue;
                                    }

                                    // only read the requested number of scans
                                    QueueWrapper<Tuple<int, int>> peaklistQueue = null;

                                    if (PurifierApiEnvironment.IsMDRONTA == true)
                                    {
                                        peaklistQueue = new QueueWrapper<Tuple<int, int>>(new ConcurrentQueue<Tuple<int, int>>());
                                    }
                                    else
                                    {
                                        peaklistQueue = new QueueWrapper<Tuple<int, int>>(new Queue<Tuple<int, int>>());
                                    }

                                    await Task.Run(() => STBDelegates.loadProjectPeaklistsOnSafeThread(document.ProjectManager.GetProject(iProjectIndex)));

                                    progress.SetJobInfo(document.ProjectManager.GetProject(iProjectIndex).Title);

                                    // The queue is passed by ref to a lambda through a captured
                                    // local. queueProjectUnassignedList may replace it, and the
                                    // replacement is what DeNovoPeakListsQueue then sees.
                                    await Task.Run(() => STBDelegates.queueProjectUnassignedList(document.ProjectManager.LoadedSearch, document.ProjectManager.GetProject(iProjectIndex), ref peaklistQueue));

                                    bool? ok = null;

                                    if (PurifierApiEnvironment.IsMDRONTA == true)
                                    {
                                        // In independent multifile projects each project's manager
                                        // clears the solutions node queue. Otherwise project 1's
                                        // manager expands the completed nodes.
                                        if (document.ProjectManager.IsIndependentMultifile)
                                        {
                                            document.ProjectManager.GetProject(iProjectIndex).DenovoManager.DeNovoQueueFinishedHelper = document.ClearDeNovoSolutionsNodeQueue;
                                        }
                                        else
                                        {
                                            document.ProjectManager.GetProject(1).DenovoManager.DeNovoQueueFinishedHelper = document.ExpandCompletedDeNovoQueueNodes;
                                        }
                                    }

                                    await Task.Run(() => PurifierApiExtensionMethods.PurifierApiExtensionMethods.DeNovoPeakListsQueue(
                                        document.ProjectManager.GetProject(iProjectIndex), peaklistQueue,
                                        STBDelegates.getPeakListHandler,
                                        document.OnePeakListOfManyDeNovoFinished,
                                        out ok, progress));

                                    processedCount++;
                                    document.SetDynamicFieldValue(DynamicFieldNames.DENOVOPROJECTSCOMPLETED, processedCount);

                                    // A null result from the de novo queue ends the whole
                                    // multi-project run early, not just this project. The GUI's
                                    // own project peak lists are restored only when another
                                    // project's lists were swapped in.
                                    if (ok == null)
                                    {
                                        // here the current project is finished running, but there are no valid peak lists loaded,
                                        // other than the main one loaded into the gui. If its not this one, load the project
                                        // peaklist back in for the GUI.
                                        if (iProjectIndex != loadedProjectIndex)
                                        {
                                            await Task.Run(() => STBDelegates.loadProjectPeaklistsOnSafeThread(document.ProjectManager.GetProject(loadedProjectIndex)));
                                        }

                                        return;
                                    }
                                    else if (!ok.Value)
                                    {
                                        await Task.Run(() => STBDelegates.loadProjectPeaklistsOnSafeThread(document.ProjectManager.GetProject(loadedProjectIndex)));

                                        await Task.Run(() => document.Application.ReportError(document.ProjectManager.GetProject(iProjectIndex).DenovoManager));

                                        document.ProjectManager.GetProject(iProjectIndex).DenovoManager.clearAllErrors();

                                        return;
                                    }
                                    else
                                    {
                                        // Mark this project as processed, then move on to the first unprocessed project
                                        processedProjects[document.ProjectManager.GetProject(iProjectIndex)] = true;

                                        // Comparing the count with the number of projects is what
                                        // ends the loop. Project indices run from 1 to
                                        // GetNumberOfProjects inclusive.
                                        if (processedProjects.Count == document.ProjectManager.GetNumberOfProjects())
                                        {
                                            isFirstTimeAll = true;
                                        }
                                        else
                                        {
                                            for (int remainingProject = 1; remainingProject <= document.ProjectManager.GetNumberOfProjects(); remainingProject++)
                                            {
                                                if (!processedProjects.ContainsKey(document.ProjectManager.GetProject(remainingProject)))
                                                {
                                                    iProjectIndex = remainingProject;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Final display should be the project panel that is actively loaded into the GUI, if different
                            if (document.ActiveProjectIndex != loadedProjectIndex)
                            {
                                await Task.Run(() => loadProjectPeaklistsOnSafeThread(document.ProjectManager.GetProject(loadedProjectIndex)));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    document.Application.ReportException(ex, ms_loggingmonitor.Source_e.SRC_Purifier);
                    document.Application.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.SRC_Purifier, PurifierApiEnvironment.IsLogExceptionStackTrace);
                }
                finally
                {
                    document.Application.SetIsEnabled(true);
                    document.Application.UseStandardCursor();
                    document.DeleteDynamicField(DynamicFieldNames.DENOVOPROJECTSCOMPLETED);
                }
            }
        }

        /// <summary>
        /// Clients call this to load a peak list into the peaklists from various background tasks
        /// (Distiller engines, this de novo call). On clean-up in the gui, need to remove all loaded
        /// peaklists, in case multiple ND engine calls retrun from running.
        /// 
        /// But also if the project is delete during multiple ND calls, should no longer load the project
        /// peaks (though it's a thread-race potential issue in the worker job queue). Callers can call file IO directly,
        /// otherwise the DenovoManager is lost. If the gui is existing, it is easier to white-list some worker
        /// loading shapes e.g. check-in or check-out scans, before the GUI object is disposed.
        /// </summary>
        static void loadProjectPeaklistsOnSafeThread(IProject project)
        {
            // Get from peaklistcollection directly, DOWNSIDE: peaklistcollection still needs explicit load peaklists
            if (PurifierApiEnvironment.IsMDRONTA == true)
            {
                // In MDRONTA mode the load runs on whatever thread called. Otherwise it is pushed
                // to the UI thread, so callers wrap this in Task.Run to keep the dispatcher free.
                doLoadPeakListsUIMethod(project);
            }
            else
            {
                RunOnUIThread<Boolean>.Run(PurifierGUISettings.PurifierApplication, doLoadPeakListsUIMethod, project);
            }
        }

        /// <summary>
        /// Performs a load peaklists on the UI thread - at the time CSI and Umpire needed it, and
        /// their methods are run off the main, and other Disatillers' worker threads
        /// </summary>
        static bool doLoadPeakListsUIMethod(params object[] parameters)
        {
            using (new WFHLongWaitHelper(quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication))
            {
                // Only the first source is marked loaded before the peak lists are read. A project
                // without peak lists returns true without loading any.
                if (!(parameters[0] as IProject).Sources.First().IsLoaded)
                {
                    (parameters[0] as IProject).Sources.First().IsLoaded = true;
                }

                if ((parameters[0] as IProject).HasPeaklists)
                {
                    (parameters[0] as IProject).PeakLists.LoadPeaklists();
                }

                return true;
            }
        }

        /// <summary>
        /// Invokes the unassigned peak list queue routing on the UI thread, where ND uses it
        /// the project's source files
        /// </summary>
        static void queueProjectUnassignedList(Search search, IProject project, ref QueueWrapper<Tuple<int, int>> queue)
        {
            // A null queue is replaced with a concurrent queue whatever the mode. Because the
            // parameter is by ref, the caller keeps the new instance.
            if (queue == null)
            {
                queue = new QueueWrapper<Tuple<int, int>>(new ConcurrentQueue<Tuple<int, int>>());
            }

            if (PurifierApiEnvironment.IsMDRONTA == true)
            {
                doQueueProjectUnassignedList(search, project, queue);
            }
            else
            {
                RunOnUIThread<Boolean>.Run(PurifierGUISettings.PurifierApplication, doQueueProjectUnassignedList, search, project, queue);
            }
        }

        /// <summary>
        /// Performs a queue active unassigned peaklist routing on the UI thread - at the time Umpire needed it, and
        /// its methods are run off the main and other Disatillers' worker threads
        /// </summary>
        static bool doQueueProjectUnassignedList(params object[] parameters)
        {
            // The argument order must match the Run call in queueProjectUnassignedList: search,
            // project, queue.
            var search = parameters[0] as Search;
            var project = parameters[1] as IProject;
            var queue = parameters[2] as QueueWrapper<Tuple<int, int>>;

            return search.QueueProjectUnassignedList(project, ref queue);
        }

        /// <summary>
        /// This can be called either by ND (RunDeNovo) at the point of execution,
        /// or GetPeakListHandler if it's called at the point of queueing/dequeueing,
        /// which invokes this call using the UI thread, because Purifier::document and
        /// its friends cant be accessed off the UI thread.)
        /// 
        /// The ProtectedMDRO access in the engine calls sometimes contains an if(){} else {}
        /// for MDRO, as a shim that uses the same calls in Purifier and all its dependent code
        /// here. But the KeepAlive wrapper is required for all calls: Scavager shouldn't try
        /// and distinquish if a peaklistquery is in its own version in peaklist collection,
        /// and the DenovoManager is aware of the external, different peaklist prior to call so
        /// it can appropriately wire-it-up. Called Keep-alive, because it keeps the DenovoQuery-
        /// peaklist pairing, for multiple file types that overload precursorcount, but for its duration.
        /// 
        /// By returning null, it skips that spectrum - because not all file types have the proper
        /// scan range within say, the first file in a merge operation. ND is basically request/response
        /// for a given peaklist object, if these calls return a peaklist then their peaklists are used
        /// and not those in Purifier, so PeakListCollection get the spectrum to run in ND.
        /// 
        /// But also Scavager is aware of the project associated with that particular scan - so this means
        /// the results can be wired-up to the external Scavager (MDRO) peaklist, which is wired-up
        /// to its external scanview in this overriden case. For reference: Purifier peaklistsquery there
        /// is a LoadSpectrum call whereby the external peaklist is injected into PeakListCollection here.
        /// 
        /// Note: Spectrum there are a set of pointers that are pre-instantiated to be returned, where for this
        /// case Purifier there is one PeakList as an 'one-row' in PeakListCollection, in its memory. Purifier
        /// cannot keep a list of all N peaklists in all N projects plus its own, and thus only loads one-at-a-time.
        /// In ND's case it already has one peaklist to serve at a time (because of course, the ND identification
        /// are not ran in parallel), and so has the equivalent of another 'one-row' available in its memory, hence
        /// minimum-priming by overriding just this internal diference in ND.
        /// </summary>
        static quasanix.purifier_api.PeakList getPeakListHandler(Project owner, int index, int precursorIndex, ref QueueWrapper<KeepAliveWrapper<DenovoQuery>> queue, params DenovoEngine[] engines)
        {
            // A null queue is replaced with a fresh non-concurrent queue. Because the parameter is
            // by ref, the caller gets that instance back.
            if (queue == null)
            {
                queue = new QueueWrapper<KeepAliveWrapper<DenovoQuery>>(new Queue<KeepAliveWrapper<DenovoQuery>>());
            }

            // The same mode split applies here: in MDRONTA mode the peak list is prepared on the
            // calling worker thread, and otherwise on the UI thread through doGetPeakList.
            if (PurifierApiEnvironment.IsMDRONTA == true)
            {
                return owner.PeakLists.PreparePeakListForDenovo(index, precursorIndex, queue, engines);
            }
            else
            {
                return RunOnUIThread<quasanix.purifier_api.PeakList>.Run(PurifierGUISettings.PurifierApplication, doGetPeakList, owner, index, precursorIndex, queue, engines);
            }
        }

        /// <summary>
        /// Only call if calling off the main thread - because Project has to be USED on the main thread
        /// otherwise Purifer's Project.PeakLists commandeers the PeakList objects (because MDRO and friends
        /// arent thread safe)
        /// </summary>
        /// <param name="args"></param>
        /// <returns>If the wrappered PeakList has been recycled, a success, if not, a value (success) will be returned next time</returns>
        static quasanix.purifier_api.PeakList doGetPeakList(params object[] args)
        {
            // The argument order must match the Run call in getPeakListHandler: owner, index,
            // precursor index, queue, engines.
            var owner = args[0] as Project;
            var index = (int)args[1];
            var precursorIndex = (int)args[2];
            var queue = args[3] as QueueWrapper<KeepAliveWrapper<DenovoQuery>>;
            var engines = args[4] as DenovoEngine[];

            return owner.PeakLists.PreparePeakListForDenovo(index, precursorIndex, queue, engines);
        }

        /// <summary>
        /// Handles the end of a de novo run over a set of peak lists, re-enabling the application
        /// and reporting any error from the de novo manager.
        /// </summary>
        /// <param name="peakLists">Peak lists that were processed</param>
        /// <param name="success">Result of the de novo run</param>
        static void deNovoAllFinishedHandler(quasanix.purifier_api.PeakLists peakLists, bool? success)
        {
            quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.SetIsEnabled(true);
            quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.UseStandardCursor();

            // null indicates no valid peaklist in sourcefile
            if (success == false)
            {
                // Show message to user about error
                quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.ReportError(peakLists.Project.DenovoManager);

                peakLists.Project.DenovoManager.clearAllErrors();
            }
        }

        /// <summary>
        /// This only needs a single peaklist, so ND msg can be printed and propagated back to Purifier.
        /// </summary>
        /// <param name="document"></param>
        static void deNovoPeakList(quasanix.purifier.gui.Lib.GUIProjectDocument document, quasanix.purifier_api.PeakList peaklist)
        {
            using (new quasanix.purifier.gui.Utilities.ApplicationBusyLock())
            {
                // The peak list must belong to this document's project manager; otherwise the call
                // does nothing.
                if (document != null && peaklist != null && document.ProjectManager == peaklist.GetProjectManager())
                {
                    using (new WaitCursor(document.Application))
                    {
                        document.Application.SetIsEnabled(false);

                        if (PurifierApiEnvironment.IsMDRONTA == true)
                        {
                            peaklist.PeakLists.Project.DenovoManager.DeNovoQueueFinishedHelper = document.ClearDeNovoSolutionsNodeQueue;
                        }

                        // The run is asynchronous. Re-enabling the application is left to the
                        // completion handler, since the wait cursor scope ends as soon as the run
                        // is queued.
                        peaklist.PeakLists.Project.DenovoManager.DeNovoPeakListAsync(peaklist, document.SinglePeakListDeNovoFinished);
                    }
                }
            }
        }

        static async void deNovoScanRange(quasanix.purifier.gui.Lib.GUIProjectDocument document, int startScan, int endScan)
        {
            using (new quasanix.purifier.gui.Utilities.ApplicationBusyLock())
            {
                try
                {
                    if (document != null && document.IsClosed == false && document.ProjectManager.GetProject(document.ActiveProjectIndex).HasPeaklists)
                    {
                        using (new WaitCursor(document.Application))
                        {
                            document.Application.SetIsEnabled(false);

                            await Task.Run(() => loadProjectPeaklistsOnSafeThread(document.ProjectManager.GetProject(document.ActiveProjectIndex)));

                            // only read the requested number of scans
                            QueueWrapper<Tuple<int, int>> peaklistQueue = null;

                            if (PurifierApiEnvironment.IsMDRONTA == true)
                            {
                                peaklistQueue = new QueueWrapper<Tuple<int, int>>(new ConcurrentQueue<Tuple<int, int>>());
                            }
                            else
                            {
                                peaklistQueue = new QueueWrapper<Tuple<int, int>>(new Queue<Tuple<int, int>>());
                            }

                            var project = document.ProjectManager.GetProject(document.ActiveProjectIndex);

                            await Task.Run(() => preparePeakListQueryQueueOnSafeThread(project, peaklistQueue, startScan, endScan));

                            bool? ok = null;

                            // Progress is sized from the queue after it has been filled, so an
                            // empty scan range gives a total of zero steps.
                            using (var progress = new quasanix.purifier_api.progress.PurifierAggregatingProgressWrapper(peaklistQueue.Count, quasanix.purifier_api.tasks.TaskNames.TASK_DENOVO_PEAKLISTS.ToResourceMessage()))
                            {
                                progress.SetJobInfo(String.Format(quasanix.purifier.gui.resources.Purifier.IDS_NO_PEAKLISTS, peaklistQueue.Count));

                                if (PurifierApiEnvironment.IsMDRONTA == true)
                                {
                                    project.DenovoManager.DeNovoQueueFinishedHelper = document.ExpandCompletedDeNovoQueueNodes;
                                }

                                await Task.Run(() => 
                                PurifierApiExtensionMethods.PurifierApiExtensionMethods.DeNovoPeakListsQueue(project, 
                                peaklistQueue, 
                                STBDelegates.getPeakListHandler,
                                document.OnePeakListOfManyDeNovoFinished,
                                out ok, progress));

                                // Only an explicit false reports errors; a null result from the
                                // queue run is treated as nothing to report.
                                if (ok == false)
                                {
                                    await Task.Run(() => document.Application.ReportError(project.DenovoManager));

                                    project.DenovoManager.clearAllErrors();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    document.Application.ReportException(ex, ms_loggingmonitor.Source_e.SRC_Purifier);
                    document.Application.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.SRC_Purifier, PurifierApiEnvironment.IsLogExceptionStackTrace);
                }
                finally
                {
                    document.Application.SetIsEnabled(true);
                    document.Application.UseStandardCursor();
                }
            }
        }

        static async void deNovoAllPeakLists(quasanix.purifier.gui.Lib.GUIProjectDocument document)
        {
            using (new quasanix.purifier.gui.Utilities.ApplicationBusyLock())
            {
                try
                {
                    if (document != null && !document.IsClosed && document.ProjectManager.GetProject(1).HasPeaklists)
                    {
                        using (var progress2 = new quasanix.purifier.gui.Lib.PurifierRedirectingProgressWrapper(document.ProjectManager.GetNumberOfProjects(), quasanix.purifier.gui.resources.Purifier.IDH_DENOVO,
                            quasanix.purifier_api.tasks.TaskNames.TASK_DENOVO_PEAKLISTS.ToResourceMessage(),
                            true, true, document.Application,
                            quasanix.purifier_api.tasks.TaskNames.TASK_LOADPEAKLISTS.ToResourceMessage(), quasanix.purifier_api.tasks.TaskNames.TASK_OPENINGDATASOURCES.ToResourceMessage()))
                        {
                            // We are only handling the part of the progress finish nearly at the end, so
                            // redirect the progress step count to only the last phase's progress
                            progress2.ShowSecondaryProgress = false;
                            progress2.AdjustChildTotalPercentageHandler = document.AdjustMultifileDenovoTotalPercentageCompleted;

                            quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.SetIsEnabled(false);

                            bool isFirstTimeAll = false;

                            var processedProjects = new Dictionary<quasanix.purifier_api.IProject, bool>();
                            var loadedProjectIndex = document.ActiveProjectIndex;
                            var iProjectIndex = loadedProjectIndex;

                            int processedCount = 0;
                            document.SetDynamicFieldValue(DynamicFieldNames.DENOVOPROJECTSCOMPLETED, processedCount);

                            while (!isFirstTimeAll)
                            {
                                using (var progress = new quasanix.purifier_api.progress.PurifierProgressWrapper(1000, quasanix.purifier_api.tasks.TaskNames.TASK_DENOVO_PEAKLISTS, true))
                                {
                                    // Otherwise there will be discrepancies between the project tiled panel on a following search load stage
                                    if (!document.ProjectManager.GetProject(iProjectIndex).HasPeaklists)
                                    {
                                        processedProjects[document.ProjectManager.GetProject(iProjectIndex)] = true;
                                        isFirstTimeAll = processedProjects.Count == document.ProjectManager.GetNumberOfProjects();
                                        for (int remainingProject = 1; remainingProject <= document.ProjectManager.GetNumberOfProjects(); remainingProject++)
                                        {
                                            if (!processedProjects.ContainsKey(document.ProjectManager.GetProject(remainingProject)))
                                            {
                                                iProjectIndex = remainingProject;
                                                break;
                                            }
                                        }
                                        continue;
                                    }

                                    // only read the requested number of scans
                                    QueueWrapper<Tuple<int, int>> peaklistQueue = null;

                                    if (PurifierApiEnvironment.IsMDRONTA == true)
                                    {
                                        peaklistQueue = new QueueWrapper<Tuple<int, int>>(new ConcurrentQueue<Tuple<int, int>>());
                                    }
                                    else
                                    {
                                        peaklistQueue = new QueueWrapper<Tuple<int, int>>(new Queue<Tuple<int, int>>());
                                    }

                                    await Task.Run(() => STBDelegates.loadProjectPeaklistsOnSafeThread(document.ProjectManager.GetProject(iProjectIndex)));

                                    progress.SetJobInfo(document.ProjectManager.GetProject(iProjectIndex).Title);

                                    await Task.Run(() => preparePeakListQueryQueueOnSafeThread(document.ProjectManager.GetProject(iProjectIndex), peaklistQueue, -1, -1));

                                    bool? ok = null;

                                    if (PurifierApiEnvironment.IsMDRONTA == true)
                                    {
                                        // Here the finished-queue helper is set on the current
                                        // project in both branches, unlike deNovoUnassigned, which
                                        // uses project 1 for the non-independent case.
                                        if (document.ProjectManager.IsIndependentMultifile)
                                        {
                                            document.ProjectManager.GetProject(iProjectIndex).DenovoManager.DeNovoQueueFinishedHelper = document.ClearDeNovoSolutionsNodeQueue;
                                        }
                                        else
                                        {
                                            document.ProjectManager.GetProject(iProjectIndex).DenovoManager.DeNovoQueueFinishedHelper = document.ExpandCompletedDeNovoQueueNodes;
                                        }
                                    }

                                    await Task.Run(() => PurifierApiExtensionMethods.PurifierApiExtensionMethods.DeNovoPeakListsQueue(
                                        document.ProjectManager.GetProject(iProjectIndex), peaklistQueue,
                                        STBDelegates.getPeakListHandler,
                                        document.OnePeakListOfManyDeNovoFinished,
                                        out ok, progress));

                                    processedCount++;
                                    document.SetDynamicFieldValue(DynamicFieldNames.DENOVOPROJECTSCOMPLETED, processedCount);

                                    if (ok == null)
                                    {
                                        // here the current project is finished running, but there are no valid peak lists loaded,
                                        // other than the main one loaded into the gui. If its not this one, load the project
                                        // peaklist back in for the GUI.
                                        if (iProjectIndex != loadedProjectIndex)
                                        {
                                            await Task.Run(() => STBDelegates.loadProjectPeaklistsOnSafeThread(document.ProjectManager.GetProject(loadedProjectIndex)));
                                        }

                                        return;
                                    }
                                    else if (!ok.Value)
                                    {
                                        await Task.Run(() => STBDelegates.loadProjectPeaklistsOnSafeThread(document.ProjectManager.GetProject(loadedProjectIndex)));

                                        await Task.Run(() => document.Application.ReportError(document.ProjectManager.GetProject(iProjectIndex).DenovoManager));

                                        document.ProjectManager.GetProject(iProjectIndex).DenovoManager.clearAllErrors();

                                        return;
                                    }
                                    else
                                    {
                                        // Mark this project as processed, then move on to the first unprocessed project
                                        processedProjects[document.ProjectManager.GetProject(iProjectIndex)] = true;

                                        if (processedProjects.Count == document.ProjectManager.GetNumberOfProjects())
                                        {
                                            isFirstTimeAll = true;
                                        }
                                        else
                                        {
                                            // Take first unprocessed project
                                            for (int remainingProject = 1; remainingProject <= document.ProjectManager.GetNumberOfProjects(); remainingProject++)
                                            {
                                                if (!processedProjects.ContainsKey(document.ProjectManager.GetProject(remainingProject)))
                                                {
                                                    iProjectIndex = remainingProject;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Final display should be the project panel that is actively loaded into the GUI, if different
                            if (document.ActiveProjectIndex != loadedProjectIndex)
                            {
                                await Task.Run(() => loadProjectPeaklistsOnSafeThread(document.ProjectManager.GetProject(loadedProjectIndex)));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    document.Application.ReportException(ex, ms_loggingmonitor.Source_e.SRC_Purifier);
                    document.Application.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.SRC_Purifier, PurifierApiEnvironment.IsLogExceptionStackTrace);
                }
                finally
                {
                    document.Application.SetIsEnabled(true);
                    document.Application.UseStandardCursor();
                    document.DeleteDynamicField(DynamicFieldNames.DENOVOPROJECTSCOMPLETED);
                }
            }
        }

        /// <summary>
        /// A reversed range is swapped first, so a scan range of 40 to 10 queues the same peak
        /// lists as 10 to 40. The default of -1 to -1 stays unchanged; deNovoAllPeakLists passes
        /// it.
        /// </summary>
        static void preparePeakListQueryQueueOnSafeThread(quasanix.purifier_api.IProject project, QueueWrapper<Tuple<int, int>> queue, int startScan = -1, int endScan = -1)
        {
            if (endScan < startScan)
            {
                int temp = endScan;
                endScan = startScan;
                startScan = temp;
            }

            // In MDRONTA mode the queue is filled on the calling thread. Otherwise the fill is
            // marshalled to the UI thread. The ConcurrentQueue vs Queue choice in the callers
            // follows the same mode flag.
            if (PurifierApiEnvironment.IsMDRONTA == true)
            {
                doPreparePeakListQueryQueueUIMethod(project, queue, startScan, endScan);
            }
            else
            {
                RunOnUIThread<Boolean>.Run(PurifierGUISettings.PurifierApplication, doPreparePeakListQueryQueueUIMethod, project, queue, startScan, endScan);
            }
        }

        /// <summary>
        /// This method always returns true
        /// </summary>
        static bool doPreparePeakListQueryQueueUIMethod(params object[] parameters)
        {
            using (new quasanix.purifier.gui.Utilities.WFHLongWaitHelper(quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication))
            {
                var project = parameters[0] as quasanix.purifier_api.Project;
                if (!project.HasPeaklists)
                {
                    return true;
                }

                var queue = parameters[1] as QueueWrapper<Tuple<int, int>>;
                var startScan = (int)parameters[2];
                var endScan = (int)parameters[3];

                var peaklists = project.PeakLists.GetScanRangePeakLists(startScan, endScan);

                // Each peak list adds one (peak list index, precursor number) pair per precursor,
                // numbered from 1. For example, a list with index 7 and three precursors queues
                // (7,1), (7,2) and (7,3).
                foreach (var peaklist in peaklists)
                {
                    int count = peaklist.PrecursorCount;
                    for (int index = 1; index <= count; index++)
                    {
                        queue.Enqueue(new Tuple<int, int>(peaklist.Index, index));
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Attaches the toolkit handlers to the document, according to the application mode
        /// </summary>
        /// <param name="document">Document to attach the handlers to</param>
        internal static void Connect(quasanix.purifier.gui.Lib.GUIProjectDocument document)
        {
            // Disconnecting first means that repeated calls never double-subscribe a handler.
            Disconnect(document);

            // Viewer mode gets only the search and tree handlers. The search toolbox also gets
            // digest, fragment, sequence tag and de novo handlers.
            if (PurifierApiEnvironment.IsViewerMode)
            {
                document.LoadSearchHandler += loadSearchIntoMemory;
                document.PeakListTreeLoadPeptidesHandler += loadPeakListMascotMatches;
                document.LoadProteinsTreeHandler += loadProteinsTree;
                document.LoadProteinsTreeProteinsHandler += loadProteinsTreeProteinsNodes;
                document.LoadProteinsTreeProteinPeptideMatchesHandler += loadProteinPeptideMatchNodes;
                document.LoadProteinsTreePeptideNodeDuplicatesHandler += loadProteinsTreePeptideNodeDuplicates;
                document.LoadUnassignedListPeptideNodesHandler += loadProteinsTreeUnassignedListNodes;
                document.UpdateSearchFormatOptionsHandler += updateSearchFormatOptions;
                document.DisplayAnalysisInfoHandler += openAnalysisInfoDlg;
                return;
            }

            if (PurifierApiEnvironment.IsSearchToolbox)
            {
                document.LoadSearchHandler += loadSearchIntoMemory;
                document.PeakListTreeLoadPeptidesHandler += loadPeakListMascotMatches;
                document.LoadProteinsTreeHandler += loadProteinsTree;
                document.LoadProteinsTreeProteinsHandler += loadProteinsTreeProteinsNodes;
                document.LoadProteinsTreeProteinPeptideMatchesHandler += loadProteinPeptideMatchNodes;
                document.LoadProteinsTreePeptideNodeDuplicatesHandler += loadProteinsTreePeptideNodeDuplicates;
                document.ProjectManager.LoadNewSearchResult = loadNewSearchIntoMemory;
                document.LoadUnassignedListPeptideNodesHandler += loadProteinsTreeUnassignedListNodes;
                document.UpdateSearchFormatOptionsHandler += updateSearchFormatOptions;
                document.DigestProteinHandler += digestProtein;
                document.FragmentPeptideHandler += fragmentPeptide;
                document.StartSequenceTagMenuHandler += setupSequenceTagStartMenuItems;
                document.UpdateSequenceTagHandler += updateSequenceTagAfterLeftClick;
                document.DeNovoPeakListHandler += deNovoPeakList;
                document.DeNovoScanRangeHandler += deNovoScanRange;
                document.DeNovoAllPeakListsHandler += deNovoAllPeakLists;
                document.DeNovoUnassignedListHandler += deNovoUnassigned;
                document.DisplayAnalysisInfoHandler += openAnalysisInfoDlg;
                return;
            }

            // otherwise only attach the search handlers if one of the searches can be loaded
            foreach (quasanix.purifier_api.Search search in document.ProjectManager.Searches)
            {
                if (search.CanLoad)
                {
                    document.LoadSearchHandler += loadSearchIntoMemory;
                    document.PeakListTreeLoadPeptidesHandler += loadPeakListMascotMatches;
                    document.LoadProteinsTreeHandler += loadProteinsTree;
                    document.LoadProteinsTreeProteinsHandler += loadProteinsTreeProteinsNodes;
                    document.LoadProteinsTreeProteinPeptideMatchesHandler += loadProteinPeptideMatchNodes;
                    document.LoadProteinsTreePeptideNodeDuplicatesHandler += loadProteinsTreePeptideNodeDuplicates;
                    document.LoadUnassignedListPeptideNodesHandler += loadProteinsTreeUnassignedListNodes;
                    document.UpdateSearchFormatOptionsHandler += updateSearchFormatOptions;
                    return;
                }
            }
        }

        /// <summary>
        /// Detaches all toolkit handlers from the document
        /// </summary>
        /// <param name="document">Document to detach the handlers from</param>
        internal static void Disconnect(quasanix.purifier.gui.Lib.GUIProjectDocument document)
        {
            document.LoadSearchHandler -= loadSearchIntoMemory;
            document.PeakListTreeLoadPeptidesHandler -= loadPeakListMascotMatches;
            document.LoadProteinsTreeHandler -= loadProteinsTree;
            document.LoadProteinsTreeProteinsHandler -= loadProteinsTreeProteinsNodes;
            document.LoadProteinsTreeProteinPeptideMatchesHandler -= loadProteinPeptideMatchNodes;
            document.LoadProteinsTreePeptideNodeDuplicatesHandler -= loadProteinsTreePeptideNodeDuplicates;
            document.LoadUnassignedListPeptideNodesHandler -= loadProteinsTreeUnassignedListNodes;
            document.UpdateSearchFormatOptionsHandler -= updateSearchFormatOptions;
            // LoadNewSearchResult is a single assignment, not an event, so it is reset to null
            // rather than removed.
            document.ProjectManager.LoadNewSearchResult = null;
            document.DigestProteinHandler -= digestProtein;
            document.FragmentPeptideHandler -= fragmentPeptide;
            document.StartSequenceTagMenuHandler -= setupSequenceTagStartMenuItems;
            document.UpdateSequenceTagHandler -= updateSequenceTagAfterLeftClick;
            document.DeNovoPeakListHandler -= deNovoPeakList;
            document.DeNovoScanRangeHandler -= deNovoScanRange;
            document.DeNovoAllPeakListsHandler -= deNovoAllPeakLists;
            document.DeNovoUnassignedListHandler -= deNovoUnassigned;
            document.DisplayAnalysisInfoHandler -= openAnalysisInfoDlg;
        }
    }
}
