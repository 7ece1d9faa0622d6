/*
 * The online scores: after a game (updateScores) the player names the score and uploads it, then sees the
 * list; from the menu (getScores) the list shows at once, highest first.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Windows.Forms;

namespace Tetris_Trial
{
    public class UploadForm : Form
    {
        TextBox nameBox;
        Button uploadButton;
        ListBox scoresList;
        Label message;
        /// <summary>
        /// The ServerUrl setting gets "scores" appended with no separator, so it has to end in "/"
        /// for the path to join.
        /// </summary>
        string serverUrl = ConfigurationManager.AppSettings["ServerUrl"];

        public UploadForm()
        {
            Text = "Scores";
            ClientSize = new System.Drawing.Size(360, 300);
            // The label shows CurrentScore as it is when the form is built.
            message = new Label { Name = "message", Location = new System.Drawing.Point(10, 10), Size = new System.Drawing.Size(340, 20),
                Text = "Your score : " + GlobalValues.CurrentScore };
            nameBox = new TextBox { Name = "nameBox", Location = new System.Drawing.Point(10, 40), Size = new System.Drawing.Size(230, 20) };
            uploadButton = new Button { Name = "uploadButton", Location = new System.Drawing.Point(250, 38), Size = new System.Drawing.Size(100, 25), Text = "Upload" };
            uploadButton.Click += uploadButton_Click;
            scoresList = new ListBox { Name = "scoresList", Location = new System.Drawing.Point(10, 70), Size = new System.Drawing.Size(340, 220) };
            Controls.AddRange(new Control[] { message, nameBox, uploadButton, scoresList });
            AcceptButton = uploadButton;

            // The name box and Upload button show only after a game (updateScores); with neither
            // flag set, the form shows just the score line and an empty list.
            nameBox.Visible = uploadButton.Visible = GlobalValues.updateScores;
            if (GlobalValues.getScores)
            {
                message.Text = "Online scores";
                // The list is fetched in the constructor, so the download is over before
                // ShowDialog shows the form.
                ListScores();
            }
        }

        void uploadButton_Click(object sender, EventArgs e)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    // The invariant culture sends 1234.5 as "1234.5" whatever the player's locale.
                    client.UploadValues(serverUrl + "scores", new NameValueCollection {
                        { "name", nameBox.Text }, { "score", GlobalValues.CurrentScore.ToString(CultureInfo.InvariantCulture) } });
                }
                // These are disabled only after a successful post, so the score is sent once;
                // after a failure they stay usable for another try.
                nameBox.Enabled = uploadButton.Enabled = false;
                message.Text = "Score uploaded.";
                ListScores();
            }
            catch (WebException)
            {
                message.Text = "The scores server could not be reached.";
            }
        }

        /// <summary>
        /// The server sends one "name TAB score" line for each score, highest first.
        /// </summary>
        void ListScores()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    // Clearing first lets the call after an upload replace the list instead of
                    // adding to it.
                    scoresList.Items.Clear();
                    // Dropping empty entries keeps the final newline from making a blank row; rows
                    // keep the server's order.
                    foreach (string line in client.DownloadString(serverUrl + "scores").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] entry = line.Split('\t');
                        // A line "player TAB 120" shows as "player : 120".
                        scoresList.Items.Add(entry[0] + " : " + entry[1]);
                    }
                }
            }
            catch (WebException)
            {
                // A failed listing right after an upload replaces "Score uploaded." with this
                // text, though the score was sent.
                message.Text = "The scores server could not be reached.";
            }
        }
    }
}
