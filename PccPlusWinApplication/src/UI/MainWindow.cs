/*
 * Builds the print service's settings window. The constructor loads the installation from
 * PccPlusService.xml in the given folder, or starts a fresh one; on that first start, if
 * IlcPrintSvc.mdb sits beside it, the constructor imports the database's printer groups and saves
 * them at once. The buttons start and stop a socket server on a background thread, save the
 * settings, add or remove groups and printers, and move a printer up or down. Each edit changes
 * the shared m_installation, and ShowGroups then rebuilds the tree from it. Each tree node's Tag
 * holds its PrinterGroup or Printer, which SelectedGroup and ChangeSelectedPrinter read back.
 * Closing the window stops the server.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using PccPlus.Core;
using PccPlus.Service;

namespace PccPlus.UI
{
	/// <summary>
	/// The program's window: loads the settings of the application folder, starts and stops the
	/// print service and keeps the printer groups.
	/// </summary>
	public class MainWindow : Form
	{
		private PccPlusInstallation m_installation;
		private string m_settingsFile;
		private SocketServer m_server;
		private Label m_status = new Label();
		private TreeView m_groups = new TreeView();
		private TextBox m_groupLabel = new TextBox();
		private TextBox m_groupId = new TextBox();
		private ComboBox m_installedPrinters = new ComboBox();

		public MainWindow() : this(System.Windows.Forms.Application.StartupPath)
		{
		}

		/// <param name="anApplicationPath">the folder holding PccPlusService.xml, data\ and templates\</param>
		public MainWindow(string anApplicationPath)
		{
			m_settingsFile = Path.Combine(anApplicationPath, "PccPlusService.xml");
			m_installation = PccPlusInstallation.LoadFromDocument(m_settingsFile);
			// A null from LoadFromDocument marks a first start, and only then is the Access
			// database imported, so saved settings are not replaced by the database on later
			// starts.
			bool isFirstStart = m_installation == null;
			if (isFirstStart)
			{
				m_installation = new PccPlusInstallation();
			}
			m_installation.ApplicationPath(anApplicationPath);
			if (m_installation.m_verboseLogging)
			{
				log4net.Config.BasicConfigurator.Configure();
			}
			if (isFirstStart && File.Exists(Path.Combine(anApplicationPath, "IlcPrintSvc.mdb")))
			{
				MdbPrinterInfoInterface.LoadPrintInfoInto(m_installation);
				m_installation.SaveToDocument(m_settingsFile);
			}

			Text = "PCC+ Print Service";
			// Tests find these controls by name through Controls.Find, and buttons by their
			// caption, which AddButton also uses as the name.
			m_groups.Name = "Groups";
			m_groupLabel.Name = "GroupLabel";
			m_groupId.Name = "GroupId";
			m_installedPrinters.Name = "InstalledPrinters";
			Width = 560;
			Height = 420;
			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.Dock = DockStyle.Top;
			buttons.Height = 96;
			AddButton(buttons, "Start", StartService);
			AddButton(buttons, "Stop", StopService);
			AddButton(buttons, "Save", delegate { m_installation.SaveToDocument(m_settingsFile); });
			buttons.Controls.Add(m_status);
			m_status.AutoSize = true;
			buttons.Controls.Add(new Label { Text = "Group label, id:", AutoSize = true });
			buttons.Controls.Add(m_groupLabel);
			buttons.Controls.Add(m_groupId);
			AddButton(buttons, "Add group", AddGroup);
			AddButton(buttons, "Remove group", RemoveGroup);
			m_installedPrinters.DropDownStyle = ComboBoxStyle.DropDownList;
			m_installedPrinters.Width = 150;
			// The printer list is filled once, here; a printer installed later shows only in a
			// newly built window.
			foreach (Printer printer in Printer.InstalledPrinters())
			{
				m_installedPrinters.Items.Add(printer.Name());
			}
			buttons.Controls.Add(m_installedPrinters);
			AddButton(buttons, "Add printer", AddPrinter);
			AddButton(buttons, "Remove printer", delegate { ChangeSelectedPrinter((group, printer) => group.RemovePrinter(printer)); });
			AddButton(buttons, "Up", delegate { ChangeSelectedPrinter((group, printer) => group.IncreasePriority(printer)); });
			AddButton(buttons, "Down", delegate { ChangeSelectedPrinter((group, printer) => group.DecreasePriority(printer)); });
			m_groups.Dock = DockStyle.Fill;
			m_groups.HideSelection = false;
			Controls.Add(m_groups);
			Controls.Add(buttons);
			// Nothing is selected yet, so no node is selected after this first fill.
			ShowGroups(null);
			ShowStatus();
			if (m_installation.m_autoStart)
			{
				StartService(this, EventArgs.Empty);
			}
		}

		private void AddButton(Control aParent, string aText, EventHandler aHandler)
		{
			Button button = new Button();
			button.Name = aText;
			button.Text = aText;
			button.AutoSize = true;
			button.Click += aHandler;
			aParent.Controls.Add(button);
		}

		private void StartService(object sender, EventArgs e)
		{
			// A second Start while the server runs does nothing.
			if (m_server != null && m_server.IsRunning())
			{
				return;
			}
			SocketServer server = m_installation.CreateSocketServer();
			// m_server is set before the thread starts, so the wait loop, ShowStatus and Stop all
			// see this server even when StartUp fails.
			m_server = server;
			// A port in use fails here; the window then shows the service stopped.
			Thread thread = new Thread(delegate()
			{
				try
				{
					server.StartUp();
				}
				catch (SocketException ex)
				{
					m_installation.Log().Debug("Unable to start the service", ex);
				}
			});
			// A background thread does not keep the process alive once the window has closed.
			thread.IsBackground = true;
			thread.Start();
			// StartUp marks the server running once it listens.
			for (int i = 0; i < 100 && thread.IsAlive && !m_server.IsRunning(); i++)
			{
				Thread.Sleep(20);
			}
			ShowStatus();
		}

		private void StopService(object sender, EventArgs e)
		{
			if (m_server != null)
			{
				// m_server is kept after shutdown; a later Start finds it not running and replaces
				// it with a new server.
				m_server.Shutdown();
			}
			ShowStatus();
		}

		private void ShowStatus()
		{
			m_status.Text = m_server != null && m_server.IsRunning()
				? "Running on port " + m_installation.ServicePort()
				: "Stopped";
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Stops the listening server so it does not outlive the window.
			StopService(this, e);
			base.OnFormClosed(e);
		}

		private void AddGroup(object sender, EventArgs e)
		{
			// The label and id come straight from the text boxes; nothing here checks for empty or
			// repeated ids.
			PrinterGroup group = m_installation.CreatePrinterGroup(m_groupLabel.Text, m_groupId.Text);
			m_installation.AddPrinterGroup(group);
			ShowGroups(group);
		}

		private void RemoveGroup(object sender, EventArgs e)
		{
			if (SelectedGroup() != null)
			{
				m_installation.RemovePrinterGroup(SelectedGroup());
				// ShowGroups reads the removed group as the selection, finds no group equal to it,
				// and leaves nothing selected.
				ShowGroups(null);
			}
		}

		private void AddPrinter(object sender, EventArgs e)
		{
			PrinterGroup group = SelectedGroup();
			if (group != null && m_installedPrinters.SelectedItem != null)
			{
				Printer printer = m_installation.CreatePrinter((string)m_installedPrinters.SelectedItem);
				group.AddPrinter(printer);
				ShowGroups(printer);
			}
		}

		private void ChangeSelectedPrinter(Action<PrinterGroup, Printer> aChange)
		{
			// Only printer nodes act: with a group node selected, the Tag cast gives null and the
			// click does nothing.
			Printer printer = m_groups.SelectedNode == null ? null : m_groups.SelectedNode.Tag as Printer;
			if (printer != null)
			{
				// SelectedGroup climbs from the printer node to its parent, so the change goes to
				// the group that holds the printer.
				aChange(SelectedGroup(), printer);
				ShowGroups(printer);
			}
		}

		/// <summary>The selected group, or the group of the selected printer.</summary>
		private PrinterGroup SelectedGroup()
		{
			TreeNode node = m_groups.SelectedNode;
			// Climbs from a printer node to its parent group node; group nodes are the tree's
			// roots.
			while (node != null && !(node.Tag is PrinterGroup))
			{
				node = node.Parent;
			}
			return node == null ? null : (PrinterGroup)node.Tag;
		}

		/// <summary>Lists each group with its printers in priority order, selecting anItem.</summary>
		private void ShowGroups(object anItem)
		{
			// Read before Nodes.Clear, which drops the selected node.
			PrinterGroup selectedGroup = SelectedGroup();
			TreeNode selection = null;
			m_groups.Nodes.Clear();
			foreach (PrinterGroup group in m_installation.PrinterGroups())
			{
				TreeNode groupNode = m_groups.Nodes.Add(group.Label() + " (" + group.GroupId() + ")");
				groupNode.Tag = group;
				// anItem wins. The old group is chosen only while nothing else has been chosen, so
				// a matching printer in a later group still replaces it.
				if (group == anItem || (selection == null && group == selectedGroup))
				{
					selection = groupNode;
				}
				foreach (Printer printer in group.Printers())
				{
					TreeNode printerNode = groupNode.Nodes.Add(printer.Name());
					printerNode.Tag = printer;
					if (printer == anItem)
					{
						selection = printerNode;
					}
				}
				groupNode.Expand();
			}
			// Setting null leaves the tree with no selection.
			m_groups.SelectedNode = selection;
		}
	}
}
