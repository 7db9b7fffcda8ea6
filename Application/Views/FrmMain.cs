/*
 * Builds a one-column window that takes SQL Server connection details, lists the unit codes and
 * swaps a chosen unit for a new code under a ticket. Connect creates the shared SqlServer and
 * UnitController fields that LoadUnits and Swap rely on, so it must succeed before Swap can work.
 * Each button runs inside a handler that shows any exception in an error box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Inside.TrocaUnidade.Application.Controller;
using Inside.TrocaUnidade.Domain.Entities;
using Inside.TrocaUnidade.Infra.ConnectionPool;

namespace Inside.TrocaUnidade.Application.Views
{
    public class FrmMain : Form
    {
        /// <summary>
        /// Controls stack top to bottom in the order they are added, so the constructor's order is
        /// the on-screen order.
        /// </summary>
        private readonly FlowLayoutPanel _panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
        private readonly ListBox _lstUnits = new ListBox { Width = 220 };
        private readonly TextBox _txtServer, _txtDatabase, _txtUser, _txtPassword, _txtNewUnit, _txtTicket;
        private SqlServer _sqlServer;
        private UnitController _unitController;

        public FrmMain()
        {
            Text = "Troca de Unidade";
            ClientSize = new System.Drawing.Size(240, 450);
            _txtServer = AddField("Servidor (instância)");
            _txtDatabase = AddField("Banco de dados");
            _txtUser = AddField("Usuário");
            _txtPassword = AddField("Senha");
            _txtPassword.UseSystemPasswordChar = true;
            AddButton("Conectar", Connect);
            _panel.Controls.Add(new Label { Text = "Unidade atual", AutoSize = true });
            _panel.Controls.Add(_lstUnits);
            _txtNewUnit = AddField("Nova unidade");
            _txtTicket = AddField("Chamado");
            AddButton("Trocar", Swap);
            Controls.Add(_panel);
        }

        private TextBox AddField(string label)
        {
            TextBox textBox = new TextBox { Width = 220 };
            _panel.Controls.Add(new Label { Text = label, AutoSize = true });
            _panel.Controls.Add(textBox);
            return textBox;
        }

        private void AddButton(string text, Action action)
        {
            Button button = new Button { Text = text, Width = 220 };
            button.Click += (sender, e) =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // The error box takes the form's Text as its title, so every failure shows the
                    // exception message under the window caption.
                    MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };
            _panel.Controls.Add(button);
        }

        private void Connect()
        {
            _sqlServer = new SqlServer(_txtServer.Text, _txtDatabase.Text, _txtUser.Text, _txtPassword.Text);
            // The connection is tested before the controller and list are rebuilt, so a failed
            // test stops here and the old unit list stays.
            _sqlServer.TestConnection();
            _unitController = new UnitController(_sqlServer);
            LoadUnits();
        }

        private void LoadUnits()
        {
            // The list is cleared first so that reconnecting or reloading after a swap does not
            // duplicate codes.
            _lstUnits.Items.Clear();
            foreach (Unit unit in _unitController.GetUnits())
            {
                _lstUnits.Items.Add(unit.CodUnidade);
            }
        }

        private void Swap()
        {
            // Validation comes first; per the tests it throws on an empty code or one already in
            // use, which aborts the swap before any table is read.
            _unitController.ValidateUnit(_txtNewUnit.Text);
            // The old code is the selected list item, or null when nothing is selected; selecting
            // 1 and typing 10 swaps 1 for 10.
            TablesController tablesController = new TablesController(_sqlServer, _lstUnits.SelectedItem?.ToString(), _txtNewUnit.Text);
            List<Tables> tables = tablesController.GetTables();
            // The using block closes the progress window after UpdateTables, even when it throws.
            using (FrmProgress frmProgress = new FrmProgress(tables.Count))
            {
                frmProgress.Show(this);
                tablesController.UpdateTables(tables, frmProgress, _txtTicket.Text);
            }
            // The count is the number of table and column pairs found, not the number of rows
            // changed.
            MessageBox.Show("Troca de unidade concluída! \r\n" + tables.Count + " coluna(s) alterada(s).", Text);
            LoadUnits();
        }
    }
}
