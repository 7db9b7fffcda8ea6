/*
 * Shows a small window whose bar runs from zero up to the given total. Each AddProgress call
 * advances it and pumps pending messages so the bar repaints during long work.
 */
using System.Windows.Forms;

namespace Inside.TrocaUnidade.Application.Views
{
    public class FrmProgress : Form
    {
        private readonly ProgressBar _progressBar = new ProgressBar { Dock = DockStyle.Fill };

        public FrmProgress(int total)
        {
            Text = "Atualizando as tabelas...";
            ClientSize = new System.Drawing.Size(360, 30);
            _progressBar.Maximum = total;
            Controls.Add(_progressBar);
        }

        public void AddProgress(int value)
        {
            _progressBar.Increment(value);
            System.Windows.Forms.Application.DoEvents();
        }

        public void EndProgress()
        {
            Close();
        }
    }
}
