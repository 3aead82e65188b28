/*
 * Shows assembly records in a standard register whose Notes column holds RTF. Each Notes cell
 * value is loaded into one shared RichEditDocumentServer, and the server's plain text is
 * displayed. HDDispose detaches the handler and disposes the server.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraRichEdit;
using TalvoNix.JobServices.GUI;

namespace TalvoNix.CostItemServices.Parametric.GUI
{
	public class CostItemAssemblyRegisterDialog : StandardRegisterDialog
	{
		#region Fields (2) 

		private RepositoryItemRichTextEdit repositoryItemRichTextEdit1;
		private RichEditDocumentServer richServer;

		#endregion Fields 

		#region Constructors (1) 

		public CostItemAssemblyRegisterDialog()
		{
			this.repositoryItemRichTextEdit1 = new RepositoryItemRichTextEdit();
			this.gridControl.PrimaryView.CustomColumnDisplayText += this.HandleDisplayRichText;
			this.richServer = new RichEditDocumentServer();
		}

		#endregion Constructors 

		#region Methods (2) 

		/// <summary>
		/// Other columns and null Notes values keep the grid's own display text.
		/// </summary>
		private void HandleDisplayRichText(object sender, CustomColumnDisplayTextEventArgs e)
		{
			if (e.Column.FieldName == "Notes" && e.Value != null)
			{
				richServer.RtfText = e.Value.ToString();
				e.DisplayText = richServer.Text;
			}
		}

		public override void HDDispose()
		{
			this.gridControl.PrimaryView.CustomColumnDisplayText -= this.HandleDisplayRichText;
			this.richServer.Dispose();

			base.HDDispose();
		}

		#endregion Methods 
	}
}
