/*
 * The trial's registration: the player enters a key, which the game's server validates. Only the answer
 * "valid" makes the game the full version; closing the form leaves it a trial.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace Tetris_Trial
{
    public class ValidateForm : Form
    {
        TextBox keyBox;
        Button validateButton;
        Label message;

        /// <summary>
        /// The form only lays out its controls; the server is contacted only when Validate is
        /// pressed, once on each press.
        /// </summary>
        public ValidateForm()
        {
            Text = "Register";
            ClientSize = new System.Drawing.Size(360, 110);
            message = new Label { Name = "message", Location = new System.Drawing.Point(10, 10), Size = new System.Drawing.Size(340, 20),
                Text = "Enter your registration key to play more levels." };
            keyBox = new TextBox { Name = "keyBox", Location = new System.Drawing.Point(10, 40), Size = new System.Drawing.Size(340, 20) };
            validateButton = new Button { Name = "validateButton", Location = new System.Drawing.Point(10, 70), Size = new System.Drawing.Size(100, 25), Text = "Validate" };
            validateButton.Click += validateButton_Click;
            Controls.AddRange(new Control[] { message, keyBox, validateButton });
            AcceptButton = validateButton;
        }

        void validateButton_Click(object sender, EventArgs e)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    // The key goes as form field "key" to the ServerUrl setting plus "validate",
                    // so that setting has to end in "/"; it is read again on each press.
                    byte[] answer = client.UploadValues(ConfigurationManager.AppSettings["ServerUrl"] + "validate",
                        new NameValueCollection { { "key", keyBox.Text } });
                    // The answer is decoded as UTF-8 and trimmed, so "valid\n" matches; the test
                    // is exact and case-sensitive, so "invalid" or "Valid" leaves the game a
                    // trial.
                    if (Encoding.UTF8.GetString(answer).Trim() == "valid")
                    {
                        // Both flags are set before Close, and the return skips the refusal text
                        // below.
                        GlobalValues.IsFull = true;
                        GlobalValues.HasValidated = true;
                        Close();
                        return;
                    }
                    message.Text = "The key was refused.";
                }
            }
            catch (WebException)
            {
                // A network failure changes no flag and keeps the form open, so the player can
                // press Validate again.
                message.Text = "The server could not be reached.";
            }
        }
    }
}
