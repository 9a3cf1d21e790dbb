using System.Drawing;
using System.Windows.Forms;

namespace SelsaVex
{
    partial class AuthForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AuthForm));
            authUsernameBox = new TextBox();
            authSubmit = new Button();
            authUsernameLabel = new Label();
            authPasswordLabel = new Label();
            backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            infoLabel = new Label();
            authPasswordBox = new TextBox();
            errorProvider = new ErrorProvider(components);
            loginLink = new LinkLabel();
            passwordLink = new LinkLabel();
            signupLink = new LinkLabel();
            ((System.ComponentModel.ISupportInitialize)errorProvider).BeginInit();
            SuspendLayout();
            // 
            // authUsernameBox
            // 
            authUsernameBox.Location = new Point(38, 39);
            authUsernameBox.Name = "authUsernameBox";
            authUsernameBox.Size = new Size(209, 20);
            authUsernameBox.TabIndex = 0;
            // 
            // authSubmit
            // 
            authSubmit.Location = new Point(101, 138);
            authSubmit.Name = "authSubmit";
            authSubmit.Size = new Size(75, 23);
            authSubmit.TabIndex = 2;
            authSubmit.Text = "Login";
            authSubmit.UseVisualStyleBackColor = true;
            authSubmit.Click += AuthSubmitClick;
            // 
            // authUsernameLabel
            // 
            authUsernameLabel.AutoSize = true;
            authUsernameLabel.Location = new Point(37, 13);
            authUsernameLabel.Name = "authUsernameLabel";
            authUsernameLabel.Size = new Size(55, 13);
            authUsernameLabel.TabIndex = 3;
            authUsernameLabel.Text = "Username";
            // 
            // authPasswordLabel
            // 
            authPasswordLabel.AutoSize = true;
            authPasswordLabel.Location = new Point(37, 73);
            authPasswordLabel.Name = "authPasswordLabel";
            authPasswordLabel.Size = new Size(53, 13);
            authPasswordLabel.TabIndex = 4;
            authPasswordLabel.Text = "Password";
            // 
            // infoLabel
            // 
            infoLabel.AutoSize = true;
            infoLabel.Location = new Point(50, 186);
            infoLabel.Name = "infoLabel";
            infoLabel.Size = new Size(143, 13);
            infoLabel.TabIndex = 5;
            infoLabel.Text = "Use same credentials as app";
            // 
            // authPasswordBox
            // 
            authPasswordBox.Location = new Point(38, 100);
            authPasswordBox.Name = "authPasswordBox";
            authPasswordBox.Size = new Size(209, 20);
            authPasswordBox.TabIndex = 1;
            authPasswordBox.UseSystemPasswordChar = true;
            // 
            // errorProvider
            // 
            errorProvider.ContainerControl = this;
            // 
            // loginLink
            // 
            loginLink.AutoSize = true;
            loginLink.Location = new Point(201, 186);
            loginLink.Name = "loginLink";
            loginLink.Size = new Size(32, 13);
            loginLink.TabIndex = 6;
            loginLink.TabStop = true;
            loginLink.Text = "log in";
            loginLink.LinkClicked += loginLink_LinkClicked;
            // 
            // passwordLink
            // 
            passwordLink.AutoSize = true;
            passwordLink.Location = new Point(89, 208);
            passwordLink.Name = "passwordLink";
            passwordLink.Size = new Size(104, 13);
            passwordLink.TabIndex = 7;
            passwordLink.TabStop = true;
            passwordLink.Text = "I forgot my password";
            passwordLink.LinkClicked += passwordLink_LinkClicked;
            // 
            // signupLink
            // 
            signupLink.AutoSize = true;
            signupLink.Location = new Point(117, 231);
            signupLink.Name = "signupLink";
            signupLink.Size = new Size(45, 13);
            signupLink.TabIndex = 8;
            signupLink.TabStop = true;
            signupLink.Text = "Sign Up";
            signupLink.LinkClicked += signupLink_LinkClicked;
            // 
            // AuthForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(284, 258);
            Controls.Add(signupLink);
            Controls.Add(passwordLink);
            Controls.Add(loginLink);
            Controls.Add(infoLabel);
            Controls.Add(authPasswordLabel);
            Controls.Add(authUsernameLabel);
            Controls.Add(authSubmit);
            Controls.Add(authPasswordBox);
            Controls.Add(authUsernameBox);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "AuthForm";
            Text = "cove.tool Login";
            ((System.ComponentModel.ISupportInitialize)errorProvider).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        private TextBox authUsernameBox;
        private Button authSubmit;
        private Label authUsernameLabel;
        private Label authPasswordLabel;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private Label infoLabel;
        private TextBox authPasswordBox;
        private ErrorProvider errorProvider;
        private LinkLabel loginLink;
        private LinkLabel signupLink;
        private LinkLabel passwordLink;
    }
}
