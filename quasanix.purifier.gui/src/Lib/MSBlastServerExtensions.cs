/*
 * Opens an MSBlast server's page in a new Internet Explorer window through COM automation, pastes
 * a query string into a text area on that page, and reports the outcome as an enum value. The
 * string overload of Launch does all of the browser work. It navigates, shows the window, polls
 * ReadyState until the page is complete or 30 s pass, then finds the field by name, falls back to
 * id, and writes the sequence. The other three overloads build that string from a peptide, from
 * sequence tags or from de novo combinations and pass it on. They return LAUNCH_FAILED for a null
 * server or source before any browser starts.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;

using SHDocVw;
using mshtml;
using PurifierApiExtensionMethods;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.sequencetags;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.legacy;
using quasanix.msparser;

namespace quasanix.purifier.gui.Lib
{
    public static class MSBlastServerExtensions
    {
        /// <summary>
        /// Outcome codes returned by every Launch overload; only OK means the text was read back
        /// from the field unchanged.
        /// </summary>
        public enum MSBlastLaunchRespose_e
        {
            OK = 0,
            LAUNCH_FAILED,
            NAVIGATION_FAILED, // e.g can't find server
            PASTE_FAILED,      // e.g. can't find an appropriate field
            PROTECTED_MODE_ENABLED, // if Internet Explorer has enhanced protected mode enabled
        }

        /// <summary>
        /// Returns OK only when the text area's value reads back equal to sequence; a COMException
        /// thrown outside the readiness wait ends in NAVIGATION_FAILED.
        /// </summary>
        public static MSBlastLaunchRespose_e Launch(this MSBlastServer server, String sequence)
        {
            try
            {
                InternetExplorer ie = new InternetExplorer();
                if (ie == null)
                {
                    return MSBlastLaunchRespose_e.LAUNCH_FAILED;
                }

                // Navigation starts before the window is shown, and the page loads asynchronously,
                // which is why ReadyState is polled below.
                ie.Navigate(server.Server);
                ie.Visible = true;

                tagREADYSTATE state = tagREADYSTATE.READYSTATE_UNINITIALIZED;

                try
                {
                    state = ie.ReadyState;
                    Stopwatch timer = Stopwatch.StartNew();
                    // Polls every 100 ms, so ReadyState is read up to about 300 times before the
                    // 30 s limit quits the browser.
                    while (state != tagREADYSTATE.READYSTATE_COMPLETE)
                    {
                        // if we've been waiting more w than 30s give up
                        if (timer.ElapsedMilliseconds >= 30000)
                        {
                            ie.Quit();
                            return MSBlastLaunchRespose_e.NAVIGATION_FAILED;
                        }
                        Thread.Sleep(0100);
                        state = ie.ReadyState;
                    }
                    timer.Stop();
                }
                catch (COMException ce)
                {
                    // Only this one HResult maps to PROTECTED_MODE_ENABLED; any other COMException
                    // from the wait is swallowed, and the code goes on to read the document.
                    if (ce.HResult == -2147417848)
                    {
                        return MSBlastLaunchRespose_e.PROTECTED_MODE_ENABLED;
                    }
                }

                // A null document means no page is available, so the browser is quit and
                // NAVIGATION_FAILED is returned.
                HTMLDocument doc = ie.Document;
                if (doc != null)
                {
                    Boolean textSet = false;
                    // With a null or whitespace field name nothing is pasted and textSet stays
                    // false, so the result is PASTE_FAILED with the window left open.
                    if (!server.HTMLField.IsNullOrWhiteSpace())
                    {
                        // first of all try getElementByName
                        IHTMLTextAreaElement textArea = null;
                        IHTMLElementCollection coll = doc.getElementsByName(server.HTMLField);
                        // The id lookup runs only when the name lookup returns no elements at all;
                        // if named elements exist but none is a text area, textArea stays null.
                        if (coll.length > 0)
                        {
                            // The first text area in document order wins; other element types with
                            // the same name are skipped.
                            foreach (var elem in coll)
                            {
                                if (elem is IHTMLTextAreaElement)
                                {
                                    textArea = elem as IHTMLTextAreaElement;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // second of all try getElementById - for some reason getElementByName
                            // doesn't seem to work on one of the MSBlast URLs. but this does.
                            IHTMLElement el = doc.getElementById(server.HTMLField);
                            if (el != null && el is IHTMLTextAreaElement)
                            {
                                textArea = el as IHTMLTextAreaElement;
                            }
                        }
                        if (textArea != null)
                        {
                            textArea.value = sequence;
                            // Reading the value back confirms the page kept it; a mismatch leads
                            // to PASTE_FAILED and is logged only when the error level is enabled.
                            if (textArea.value == sequence)
                            {
                                textSet = true;
                            }
                            else if (ms_loggingmonitor.getDefaultMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.ERROR, ms_loggingmonitor.Source_e.GUI))
                            {
                                ms_loggingmonitor.getDefaultMonitor().logMessage(
                                    ms_loggingmonitor.Level_e.ERROR, ms_loggingmonitor.Source_e.PURIFIER, 263067, "Failed to paste into field " + server.HTMLField);
                            }
                        }
                        else if (ms_loggingmonitor.getDefaultMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.ERROR, ms_loggingmonitor.Source_e.GUI))
                        {
                            ms_loggingmonitor.getDefaultMonitor().logMessage(
                                ms_loggingmonitor.Level_e.ERROR, ms_loggingmonitor.Source_e.PURIFIER, 263067, "Failed to find field " + server.HTMLField);
                        }
                    }
                    if (textSet)
                    {
                        return MSBlastLaunchRespose_e.OK;
                    }
                    else
                    {
                        return MSBlastLaunchRespose_e.PASTE_FAILED;
                    }
                }
                else
                {
                    ie.Quit();
                    return MSBlastLaunchRespose_e.NAVIGATION_FAILED;
                }
            }
            catch (COMException)
            {
                // e.g. 0x8001010A
                return MSBlastLaunchRespose_e.NAVIGATION_FAILED;
            }
        }

        public static MSBlastLaunchRespose_e Launch(this MSBlastServer server, IPeptideSource peptideSource)
        {
            if (server == null)
            {
                return MSBlastLaunchRespose_e.LAUNCH_FAILED;
            }
            if (peptideSource == null)
            {
                return MSBlastLaunchRespose_e.LAUNCH_FAILED;
            }

            // Only the converted peptide's Sequence string is sent to the browser overload.
            IPurifierPeptide peptide = peptideSource.ToPeptide();
            return server.Launch(peptide.Sequence); // only going to work out without modifications or missed cleavages
        }

        public static MSBlastLaunchRespose_e Launch(this MSBlastServer server, ISequenceTagProvider tagSource, int? index = null)
        {
            if (server == null)
            {
                return MSBlastLaunchRespose_e.LAUNCH_FAILED;
            }
            if (tagSource == null)
            {
                return MSBlastLaunchRespose_e.LAUNCH_FAILED;
            }

            List<PurifierSequenceTag> tags = tagSource.ToDisplayableSequenceTags();
            StringBuilder sb = new StringBuilder();
            // A null index concatenates the query strings of every tag in list order; a value
            // selects only the tag at that position, and an index outside the list yields an empty
            // query string.
            for (int i = 0; i < tags.Count; i++)
            {
                if (index == null || index.Value == i) // null for all
                {
                    string s = tags[i].ToMSBlastQueryString();
                    // For pieces "AB-" then "-CD", the second loses its leading dash, so the
                    // buffer becomes "AB-CD".
                    if (sb.Length > 0 && sb.ToString().EndsWith("-") && s.StartsWith("-"))
                    {
                        // trim any preceeding - so that the next - isn't read as a dash
                        s = s.Substring(1);
                    }
                    sb.Append(s);
                }
            }
            return server.Launch(sb.ToString());
        }

        public static MSBlastLaunchRespose_e Launch(this MSBlastServer server, IDeNovoSolutionProvider denovoSource)
        {
            if (server == null)
            {
                return MSBlastLaunchRespose_e.LAUNCH_FAILED;
            }
            if (denovoSource == null)
            {
                return MSBlastLaunchRespose_e.LAUNCH_FAILED;
            }
            // Combinations are built from the solution using the project's Mascot configuration
            // files and the de novo parameters; a null result returns LAUNCH_FAILED without
            // opening a browser.
            PurifierDenovoCombs combs = denovoSource.DeNovoSolution.PurifierDenovoCombs(denovoSource.Document.ProjectManager.MascotConfigFiles, denovoSource.DeNovoParameters);
            if (combs != null)
            {
                return server.Launch(combs.ToMSBlastQueryString());
            }
            return MSBlastLaunchRespose_e.LAUNCH_FAILED;
        }
    }
}
