namespace ixriToOverride
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.receivedString = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.axisForce = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.thrusters = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.tweak = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(34, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Cmd: ";
            // 
            // receivedString
            // 
            this.receivedString.AutoSize = true;
            this.receivedString.Location = new System.Drawing.Point(53, 9);
            this.receivedString.Name = "receivedString";
            this.receivedString.Size = new System.Drawing.Size(35, 13);
            this.receivedString.TabIndex = 1;
            this.receivedString.Text = "label2";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(30, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Axi:  ";
            // 
            // axisForce
            // 
            this.axisForce.AutoSize = true;
            this.axisForce.Location = new System.Drawing.Point(53, 22);
            this.axisForce.Name = "axisForce";
            this.axisForce.Size = new System.Drawing.Size(35, 13);
            this.axisForce.TabIndex = 3;
            this.axisForce.Text = "label3";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 35);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(29, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Thr: ";
            // 
            // thrusters
            // 
            this.thrusters.AutoSize = true;
            this.thrusters.Location = new System.Drawing.Point(53, 35);
            this.thrusters.Name = "thrusters";
            this.thrusters.Size = new System.Drawing.Size(35, 13);
            this.thrusters.TabIndex = 5;
            this.thrusters.Text = "label4";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 48);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(34, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Twk: ";
            // 
            // tweak
            // 
            this.tweak.AutoSize = true;
            this.tweak.Location = new System.Drawing.Point(53, 48);
            this.tweak.Name = "tweak";
            this.tweak.Size = new System.Drawing.Size(35, 13);
            this.tweak.TabIndex = 7;
            this.tweak.Text = "label5";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Controls.Add(this.tweak);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.thrusters);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.axisForce);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.receivedString);
            this.Controls.Add(this.label1);
            this.Name = "Form1";
            this.Text = "Form1";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
