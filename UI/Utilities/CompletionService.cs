/*
 * Builds the completion entries offered in the command line and hands them to the main form. There
 * is one entry per enabled plugin, labelled with its alias when one is set, followed by one entry
 * per filtering command. UpdateCompletionBox is the entry point: it locks the list itself,
 * rebuilds it, then synchronously runs the form's update delegate on the form's thread. Both item
 * classes only hold a label and a description. Their Value equals the label, and their Icon is
 * fetched from the image resolver on every read.
 */
using System;
using System.Collections.Generic;
using log4net;
using PluginCore;
using UI.CustomForms;

namespace UI.Utilities {
	public class CompletionService {

        private static readonly ILog log=LogManager.GetLogger("CompletionService");

		/// <summary>
		/// Returns the same list instance that UpdateCompletions clears and refills, not a snapshot
		/// of it.
		/// </summary>
		public List<ICompletionListItem> CommandCompletions {
			get { return commandCompletions; }
		}

        private List<ICompletionListItem> commandCompletions;

        private CommandLineForm mainForm;

		public CommandLineForm MainForm {
			get { return mainForm; }
			set { mainForm = value; }
		}
		internal CompletionService() {
            commandCompletions=new List<ICompletionListItem>();
        }

        /// <summary>
        /// Expects the caller to hold the lock on commandCompletions, as UpdateCompletionBox does.
        /// Because the list is cleared first, plugin commands always come before filters in the
        /// rebuilt list.
        /// </summary>
        private void UpdateCompletions() {
            commandCompletions.Clear();
            List<PluginWrapper> enabled = GlobalServices.Instance.PluginService.EnabledPlugins;
            foreach(PluginWrapper pw in enabled) {
                PluginCore.IPlugin ipl=pw.Instance;
                string alias=ipl.Command;
                // A non-empty CommandAlias overrides the plugin's own Command. For example,
                // Command "g" with alias "google" is listed and inserted as "google".
                if(ipl.Settings!=null && !string.IsNullOrEmpty(ipl.Settings.CommandAlias))
                    alias=ipl.Settings.CommandAlias;
                CommandCompletionListItem ccli=new CommandCompletionListItem(alias,ipl.Description);
                commandCompletions.Add(ccli);
            }

            List<PluginCore.IFilteringCommand> filters = GlobalServices.Instance.PluginService.Filters;
            foreach(IFilteringCommand filter in filters) {

                // Filters have no separate description, so the name fills both slots.
                FilterCompletionListItem fcli=new FilterCompletionListItem(filter.Name,filter.Name);
                commandCompletions.Add(fcli);
            }
            log.DebugFormat("Command completion list has been updated. {0} completions available",commandCompletions.Count);
        }

        public void UpdateCompletionBox() {

            lock(this.commandCompletions) {
                // get commands to populate
                UpdateCompletions();
                if(MainForm!=null) {
                    // Control.Invoke blocks until the delegate has run on the form's thread, so
                    // the form reads the list while this lock is still held.
                    MainForm.Invoke(MainForm.UpdateCompletionItemsMethod);
                }
            }
            
        }
        
	}

	public class CommandCompletionListItem :ICompletionListItem {
		private string label, description;
		public CommandCompletionListItem(string label, string description) {
			this.label = label;
			this.description = description;
		}

		#region ICompletionListItem Members

		public string Label {
			get { return label; }
		}

		public string Description {
			get { return description; }
		}

		public System.Drawing.Bitmap Icon {
			// Looked up on every read. Command items and filter items differ only in the key
			// passed here.
			get { return GlobalServices.Instance.ImageResolverService.GetComposedBitmap("21"); }
		}

        public string Value {
            get { return this.label; }
        }

		#endregion
	}

	public class FilterCompletionListItem : ICompletionListItem {
		private string label, description;
		public FilterCompletionListItem(string label, string description) {
			this.label = label;
			this.description = description;
		}

		#region ICompletionListItem Members

		public string Label {
			get { return label; }
		}

		public string Description {
			get { return description; }
		}

		public System.Drawing.Bitmap Icon {
			get { return GlobalServices.Instance.ImageResolverService.GetComposedBitmap("17"); }
		}

        public string Value {
            get { return this.label; }
        }
        #endregion
    }
}
