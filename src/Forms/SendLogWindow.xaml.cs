/*
 * Collects a user's contact details and problem description through a bound form, zips the data
 * directory and mails the archive together with those details over SMTP. While open, the window
 * dims its parent, and closing it restores the parent. A send first requires all five fields to be
 * non-empty. The archive is built only while no send has failed yet; after a failure, a retry
 * attaches the archive that already exists.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using VALNEBEX.Common;
using VALNEBEX.Data;

namespace VALNEBEX.Forms
{
	/// <summary>
	/// Logika interakcji dla klasy SendLogWindow.xaml
	/// </summary>
	public partial class SendLogWindow : Window
	{
		/// <summary>
		/// Dimmed to 0.4 opacity in the constructor; sendLogWindow_Closed sets it back to 1.0.
		/// </summary>
		Window parent;
		private BindingContext bCtx;
		/// <summary>
		/// Starts true and turns false after the first failed send, which stops later clicks from
		/// rebuilding the archive.
		/// </summary>
		private bool firstSend;
		
		public SendLogWindow(Window parent)
		{
			this.parent = parent;
			this.parent.Opacity = 0.4;
			firstSend = true;
			
			InitializeComponent();
			// The context is assigned after InitializeComponent, so the controls created there
			// bind to it.
			bCtx = new BindingContext();
			this.DataContext = bCtx;
		} 

		private void sendLogWindow_Closed(object sender, EventArgs e)
		{
			parent.Opacity = 1.0;
		}

		private void butClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void butSend_Click(object sender, RoutedEventArgs e)
		{
			// The message window is created before validation so that the warning, failure and
			// success paths can all reuse it.
			MsgWindow msgForm = new MsgWindow(this);
			msgForm.Width = 300;
			msgForm.Height = 120;
			msgForm.setButtons(false, true, false, false, false);
			
			// If any field is null or empty, a warning is shown and the method returns before any
			// archive or network work, leaving the window open.
			if (string.IsNullOrEmpty(bCtx.name) || string.IsNullOrEmpty(bCtx.tel) ||
				string.IsNullOrEmpty(bCtx.email) || string.IsNullOrEmpty(bCtx.car) ||
				string.IsNullOrEmpty(bCtx.desc)) {
				
				msgForm.labTitle.Content = DictHelper.GetString("Warning");
				msgForm.labMsg.Text = DictHelper.GetString("Please fill in all fields");
				msgForm.ShowDialog();
				
				return;
			}
			
			string zipFile = Settings.currentSettings.dataDir + "\\valnebex.zip";
			if (firstSend) {
				if (File.Exists(zipFile)) {
					File.Delete(zipFile);
				}
				Settings.CompressDirectory(Settings.currentSettings.dataDir, zipFile);
			}
			
			// If no archive exists at this point, no mail is sent and the window simply closes.
			if (File.Exists(zipFile)) {
				SmtpClient client = new SmtpClient();
				client.Port = 587;
				client.Host = "smtp.mail.pl";
				client.EnableSsl = true;
				client.Timeout = 10000;
				client.DeliveryMethod = SmtpDeliveryMethod.Network;
				client.UseDefaultCredentials = false;
				client.Credentials = new NetworkCredential("log@diagnostics.example", "SMTP_PASSWORD_PLACEHOLDER");
				
				string subject = string.Format("Logi od {0} z dnia {1:yyyy-MM-dd HH:mm:ss}", bCtx.name, DateTime.Now);
				string logMsg = "Imię i nazwisko: {0}\r\nTelefon: {1}\r\nE-mail: {2}\r\nPojazd: {3}\r\nWersja oprogramowania: {4}\r\nOpis problemu:\r\n{5}";
				// The version reported is that of the executing assembly.
				string body = string.Format(logMsg, bCtx.name, bCtx.tel, bCtx.email, bCtx.car, Assembly.GetExecutingAssembly().GetName().Version.ToString(), bCtx.desc);
				
				using MailMessage mailMsg = new MailMessage("log@diagnostics.example", "log@diagnostics.example", subject, body);
				mailMsg.BodyEncoding = Encoding.UTF8;
				mailMsg.Attachments.Add(new Attachment(zipFile));
				
				try {
					client.Send(mailMsg);
				}
				catch (Exception) {
					
					msgForm.labTitle.Content = DictHelper.GetString("Warning");
					msgForm.labMsg.Text = DictHelper.GetString("Failed to send log");
					msgForm.ShowDialog();
					firstSend = false;
					
					return;
				}
				
				msgForm.labTitle.Content = DictHelper.GetString("Information");
				msgForm.labMsg.Text = DictHelper.GetString("Logs has been successfully sent");
				msgForm.ShowDialog();
			}
			
			this.Close();
		}
		
		/// <summary>
		/// Bound as the DataContext; each of the five properties must be non-empty before
		/// butSend_Click will send.
		/// </summary>
		private class BindingContext
		{
			public string name { get; set; }
			public string tel { get; set; }
			public string email { get; set; }
			public string car { get; set; }
			public string desc { get; set; }
		}
	}
}
