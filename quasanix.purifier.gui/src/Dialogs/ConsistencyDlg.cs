/*
 * Modal dialog listing the paths of projects found inconsistent, with a message chosen by the
 * caller. One constructor takes projects and picks the existing- or new-project message from
 * existingIMP; the other takes project file definitions and always uses the existing-project
 * message. Both fill Projects and Message before InitializeComponent, since neither raises change
 * notices, and bring the window forward once its content renders.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using quasanix.purifier_api;
namespace quasanix.purifier.gui.Dialogs
{
  public partial class ConsistencyDlg : Window
  {
    public string Header
    {
      get{ return resources.Purifier.IDS_CONSISTENCY;}
    }

    public string Message
    {
     get;private set;
    }

    public string Ok
    {
      get{ return resources.Purifier.TXT_OK;}
    }

    public string Cancel
    {
      get{ return resources.Purifier.TXT_CANCEL;}
    }

    public List<string> Projects
    {
      get;
      private set;
    }

    public ConsistencyDlg(List<IProject> inconsistentProjects, bool existingIMP)
    {
      Projects = new List<string>();

      foreach(var project in inconsistentProjects)
      {
        Projects.Add(project.ProjectPath);
      }

      Message = existingIMP ? resources.Purifier.IDS_INCONSISTENT_EXISTING_PROJECT : resources.Purifier.IDS_INCONSISTENT_NEW_PROJECT;

      ContentRendered += new EventHandler(consistencyDlg_ContentRendered);
      InitializeComponent();
    }

    public ConsistencyDlg(List<IProjectFileDefinition> inconsistentProjects)
    {
      Projects = new List<string>();

      foreach(var project in inconsistentProjects)
      {
        Projects.Add(project.Path);
      }

      Message = resources.Purifier.IDS_INCONSISTENT_EXISTING_PROJECT;

      ContentRendered += new EventHandler(consistencyDlg_ContentRendered);
      InitializeComponent();
    }

    /// <summary>
    /// Activates the dialog once drawn so it comes to the foreground.
    /// </summary>
    private void consistencyDlg_ContentRendered(object sender, EventArgs e)
    {
      Activate();
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
    }

  }
}
