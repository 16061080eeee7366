/*
 * Shows a modal, top-most dialog that collects the 4-digit input-assistance PIN for the card. The
 * OK and Cancel buttons carry DialogResult values and are also the form's Accept and Cancel
 * buttons. Clicking them, or pressing Enter or Escape, therefore closes the dialog with that
 * result, and their Click handlers only log. Callers read the public txtPassword.Text after
 * ShowDialog returns OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MKPF;

namespace MKPF
{
    /// <summary>
    /// 券面情報入力補助用アプリケーションのパスワード入力用のフォームです。
    /// </summary>
    public class MKCYInputAssistanceAPForm : Form
    {
        /// <summary>
        /// ロガー
        /// </summary>
        private readonly MKPFLogger logger = MKPFLogger.GetInstance();

        /// <summary>
        /// 必要な設定変数です。
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// 入力補助用パスワードです。
        /// </summary>
        public System.Windows.Forms.TextBox txtPassword;

        /// <summary>
        /// Headerのラベルです。
        /// </summary>
        private System.Windows.Forms.Label lblHeader;

        /// <summary>
        /// パスワードのラベルです。
        /// </summary>
        private System.Windows.Forms.Label lblPassword;

        /// <summary>
        /// Footerのラベルです。
        /// </summary>
        private System.Windows.Forms.Label lblFooter;

        /// <summary>
        /// OKボタンです。
        /// </summary>
        private System.Windows.Forms.Button btnOK;

        /// <summary>
        /// キャンセルボタンです。
        /// </summary>
        private System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// パスワード入力フォームクラスのコンストラクタです。
        /// </summary>
        public MKCYInputAssistanceAPForm()
        {
            // Builds all controls. txtPassword is masked with '*', limited to 4 characters, and
            // has the IME turned off.
            InitializeComponent();

        }

        /// <summary>
        /// OKボタン押下時のイベントです。
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // The dialog closes with OK through btnOK's DialogResult after this handler returns;
            // the handler itself only logs.
            logger.Debug("OKボタンクリック");

        }

        /// <summary>
        /// キャンセルボタン押下時のイベントです。
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            logger.Debug("キャンセルボタンクリック");
        }

        /// <summary>
        /// Disposeメソッドです。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container when one is present, then lets the base form release
            // its controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナーサポートに必要なメソッドです。
        /// このメソッドの内容をコード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.lblHeader = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lblFooter = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblHeader
            // 
            this.lblHeader.AutoSize = true;
            this.lblHeader.Location = new System.Drawing.Point(26, 20);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(284, 13);
            this.lblHeader.TabIndex = 0;
            this.lblHeader.Text = "券面事項入力補助用パスワードを入力して下さい。";
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(48, 50);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(81, 13);
            this.lblPassword.TabIndex = 1;
            this.lblPassword.Text = "パスワード(&P)";
            // 
            // txtPassword
            // 
            this.txtPassword.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.txtPassword.Location = new System.Drawing.Point(135, 47);
            this.txtPassword.MaxLength = 4;
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(212, 20);
            this.txtPassword.TabIndex = 2;
            // 
            // lblFooter
            // 
            this.lblFooter.Location = new System.Drawing.Point(26, 143);
            this.lblFooter.Name = "lblFooter";
            this.lblFooter.Size = new System.Drawing.Size(369, 62);
            this.lblFooter.TabIndex = 3;
            this.lblFooter.Text = "券面事項入力補助用パスワードは数字4桁です。本パスワードは3回連続で間違えるとロックされま" +
            "すのでご注意ください。\r\nロックした場合は市区町村窓口にてパスワード初期化を申請してく" +
            "ださい。";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(96, 88);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(87, 25);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(225, 88);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(87, 25);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "ｷｬﾝｾﾙ";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // MKCYInputAssistanceAPForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(419, 214);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lblFooter);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.lblHeader);
            this.Font = new System.Drawing.Font("ＭＳ Ｐゴシック", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MKCYInputAssistanceAPForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "個人番号カード\u3000券面事項入力補助";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
