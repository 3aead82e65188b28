using System;
using System.IO;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using TalvoNix.UserInterface;

namespace TalvoNix.PayItemServices.ImportExport.GUI
{
	/// <summary>
	/// Shows the merge result text and can print it.
	/// </summary>
	public class MergeResultsDialog : MergeResultsForm
	{
		#region Private Members

		// Printing variables
		private PrintDialog mDlgPrint;
		private PrintDocument mErrorDoc;
		private const int PRINT_CHAR_NUMBER = 100;
		private StringReader mStringReader;

		/// <summary>
		/// A flag representing whether or not the user hit the OK button (true) or the Cancel button (false).
		/// </summary>
		public bool Success;

		#endregion

		#region Construction

		public MergeResultsDialog() 
		{
			btnOk.Click += new EventHandler(this.btnOk_Click);
			btnCancel.Click += new EventHandler(this.btnCancel_Click);
			btnPrint.Click += new EventHandler(this.btnPrint_Click);

			mDlgPrint = new PrintDialog();
			Utility.ConfigurePrintDialog(mDlgPrint);

			mErrorDoc = new PrintDocument();
			mErrorDoc.PrintPage += new PrintPageEventHandler(this.mErrorDoc_PrintPage);
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Handle when the user clicks the OK button.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event parameter.</param>
		private void btnOk_Click(object sender, EventArgs e)
		{
			Success = true;
			Close();
		}

		/// <summary>
		/// Handle when the user clicks the Cancel button.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event parameter.</param>
		private void btnCancel_Click(object sender, EventArgs e)
		{
			Success = false;
			Close();
		}

		public string Message
		{
			set
			{
				this.txtMessage.Text = value;
			}
		}

		private void btnPrint_Click(object sender, EventArgs e)
		{
			mDlgPrint.Document = mErrorDoc;
			string strMsg = this.txtMessage.Text;
			// A new reader is made for each print, so every job starts at the first line; the page
			// handler reads on from where the last page ended.
			mStringReader = new StringReader(strMsg);
			if (mDlgPrint.ShowDialog() == DialogResult.OK)
			{
				mErrorDoc.Print();
			}
		}

		private void mErrorDoc_PrintPage(object sender, PrintPageEventArgs ev)
		{
			float linesPerPage = 0;
			float yPos = 0;
			int count = 0;
			float leftMargin = ev.MarginBounds.Left;
			float topMargin = ev.MarginBounds.Top;
			string line = null;
			
			// Only the font size comes from the textbox; the typeface is always Tahoma.
			Font printFont = new Font("Tahoma",txtMessage.Font.Size);
			using (SolidBrush brush = new SolidBrush(Color.Black))
			{
      
				// Calculate the number of lines per page.
				linesPerPage = ev.MarginBounds.Height/printFont.GetHeight(ev.Graphics);
       
				// Print each line of the file.
				while (count < linesPerPage  &&  
					((line=mStringReader.ReadLine()) != null))
				{
					// Lines longer than 100 characters are split into pieces of 100, e.g. 250
					// characters print as 100, 100 and 50.
					if (line.Length > PRINT_CHAR_NUMBER)
					{
						// The pieces of one long line all go on the current page even past
						// linesPerPage, so a long line can run over the bottom margin.
						for (int i = 0; i < line.Length;i+= PRINT_CHAR_NUMBER)
						{
							yPos = topMargin + count*printFont.GetHeight(ev.Graphics);
							if (i  + PRINT_CHAR_NUMBER > line.Length)
							{									
								ev.Graphics.DrawString(line.Substring(i,line.Length - i),printFont, brush, 
									leftMargin,yPos, new StringFormat());                   
							}
							else
							{
								ev.Graphics.DrawString(line.Substring(i,PRINT_CHAR_NUMBER),printFont, brush, 
									leftMargin,yPos, new StringFormat());                       
							}
							count++;
						}

					}
					else
					{
						yPos = topMargin + count*printFont.GetHeight(ev.Graphics);
						ev.Graphics.DrawString(line,printFont, brush, 
							leftMargin,yPos, new StringFormat());
					
						count++;
					}

				}
       
				// If more lines exist, print another page.
				if (line != null)
				{
					ev.HasMorePages = true;
				} 
				else	
				{
					ev.HasMorePages = false;
				}
			}
		}

		#endregion // Event Handlers
	}
}
