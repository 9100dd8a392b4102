/*
 * Holds the fixed prompts that the dashboard shows as cards with a Copy button. Each item pairs a
 * bold Title with the Text that goes to the clipboard.
 */
using System.Collections.Generic;

namespace BasicMonitor
{
    /// <summary>
    /// Both are public fields that start as empty strings.
    /// </summary>
    public class PromptItem { public string Title = ""; public string Text = ""; }

    public static class Prompts
    {
        /// <summary>
        /// Only the reference is readonly, so the list itself can still change. The dashboard reads
        /// it once when a window is built, so later changes show only in new windows.
        /// </summary>
        public static readonly List<PromptItem> All = new()
        {
            new PromptItem { Title = "Free up RAM now",
                Text = "My RAM is running high. Look at what's using the most memory right now, tell me what's safe to close, and close the obvious wins. Don't touch my antivirus or anything I'm actively working in." },
            new PromptItem { Title = "Reclaim disk space",
                Text = "My disk is getting full. Find the biggest reclaimable caches and junk — dev caches (npm/pip/yarn/electron), temp files, the recycle bin, old installers in Downloads — and clear the safe ones. Show me anything big that needs my decision before deleting it." },
            new PromptItem { Title = "Trim startup bloat",
                Text = "Audit my Windows startup apps and background services. List what auto-launches at boot, flag anything I likely don't need that's eating RAM, and disable the ones I confirm." },
            new PromptItem { Title = "Find the space hogs",
                Text = "Show me the biggest files and folders on my C: drive (top 20), grouped so I can quickly see what's worth deleting or moving off the drive." },
            new PromptItem { Title = "Explain the memory pressure",
                Text = "My committed memory is near the limit and the pagefile is large. Explain what's driving the memory commit, which apps are the worst offenders, and what I can safely close or change." },
            new PromptItem { Title = "Kill orphaned background processes",
                Text = "Check for orphaned background processes — leftover dev servers, stray node processes, scripts I forgot about — and kill the ones that aren't doing anything useful." },
        };
    }
}
