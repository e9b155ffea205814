/*
 * Product-selection page: one checked list shows the model's install products, and a second list
 * and a path box show the server roles and install path of the selected product. Check changes and
 * path edits are written straight back into the model objects, which relies on list positions
 * matching positions in the model's lists. When the model raises InstallItemCheck on the
 * SelectProduct step, the panel validates the checked products and reports the result through the
 * event arguments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Zentelix.EsCloud.Install.Matedata;

namespace Zentelix.EsCloud.Install
{
    public partial class SelectProductPanel : UserControl,IInstallPanel
    {

        #region Constructors

        /// <summary>
        /// Only builds the controls. InstallController stays unset and no model events are
        /// subscribed.
        /// </summary>
        public SelectProductPanel()
        {
            InitializeComponent();
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The list is filled after base.OnLoad, using the model's current product order and
            // check states.
            this.ResetInstallProducts();
        }

        void InstallModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }

        void InstallModel_ReportInstallProgress(object sender, EsCloudInstallEventArgs e)
        {
        }

        void InstallModel_InstallItemCheck(object sender, EsCloudInstallItemCheckArgs e)
        {
            // Validation applies only on this panel's step. On other steps the arguments are left
            // as received.
            if(this.InstallController.InstallModel.CurrentStep!=InstallStep.SelectProduct)
                return;
            List<InstallProduct> _InstallProducts = this.InstallController.InstallModel.InstallProducts;

            // Each failing check sets HasError and overwrites Message, so the last failure found
            // wins and HasError is never cleared here. For example, if product A has no path and
            // product B has no checked role, Message ends up as B's server-role text.
            foreach (var item in _InstallProducts)
            {
                if (item.IsChecked)
                {
                    // Product code "15" does not need a path, but any path it does have is still
                    // checked for existence below.
                    if (item.ProductCode != "15" && string.IsNullOrWhiteSpace(item.InstallPath))
                    {
                        e.HasError = true;
                        e.Message =string.Format(Properties.Resources.ProductPathNoSetting,item.ProductCatogrey);
                    }

                    if (!string.IsNullOrWhiteSpace(item.InstallPath) &&!Directory.Exists(item.InstallPath) )
                    {
                        e.HasError = true;
                        e.Message = string.Format(Properties.Resources.ProductPathCheckedError, item.ProductCatogrey);
                    }

         
                    // FindIndex returns -1 when no role is checked, including when the role list
                    // is empty.
                    if (item.ServerRoles.FindIndex(o => o.IsChecked) < 0)
                    {
                        e.HasError = true;
                        e.Message = string.Format(Properties.Resources.ProductServerRoleNoSetting,item.ProductCatogrey);
                    }
                }
            }
        }

        #endregion

        #region Constructors

        public SelectProductPanel(InstallController installController)
        {
            InitializeComponent();
            this.InstallController = installController;

            this.InstallController.InstallModel.PropertyChanged +=
                 new PropertyChangedEventHandler(InstallModel_PropertyChanged);

            this.InstallController.InstallModel.ReportInstallProgress +=
                new EventHandler<EsCloudInstallEventArgs>(InstallModel_ReportInstallProgress);

            this.InstallController.InstallModel.InstallItemCheck += new EventHandler<EsCloudInstallItemCheckArgs>(InstallModel_InstallItemCheck);
        }


        private void ResetInstallProducts()
        {
            // Items are added in model order, so a list index equals the index into
            // InstallProducts, which the check and selection handlers depend on.
            this.chkListProducts.Items.Clear();
            foreach (var item in this.InstallController.InstallModel.InstallProducts)
            {
                this.chkListProducts.Items.Add(item, item.IsChecked);
            }
        }
        #endregion

        #region Control Events

        private void chkListProducts_ItemCheck(object sender, ItemCheckEventArgs e)
        {
           // ItemCheck fires before the state changes, so NewValue is the state being applied.
           // Indeterminate counts as unchecked.
           this.InstallController.InstallModel.InstallProducts[e.Index].IsChecked =( e.NewValue == CheckState.Checked ? true : false);
        }

        private void chkListProducts_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Setting the text raises TextChanged, which writes the same path back to the newly
            // selected product. The role list is then rebuilt from that product's roles.
            this.txtproductpath.Text = this.InstallController.InstallModel.InstallProducts[this.chkListProducts.SelectedIndex].InstallPath;
            this.chkListServerRoles.Items.Clear();
            foreach (var item in this.InstallController.InstallModel.InstallProducts[this.chkListProducts.SelectedIndex].ServerRoles)
            {
                this.chkListServerRoles.Items.Add(item, item.IsChecked);
            }
        }

        private void chkListProducts_Format(object sender, ListControlConvertEventArgs e)
        {
            // Shows the product's category text in place of the object's ToString.
            if (e.ListItem != null)
                e.Value = (e.ListItem as InstallProduct).ProductCatogrey;
        }

        private void chkListServerRoles_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // The role list is rebuilt only from the selected product's roles, so the role index
            // is resolved against that product.
            this.InstallController.InstallModel.InstallProducts[this.chkListProducts.SelectedIndex].ServerRoles[e.Index].IsChecked = (e.NewValue == CheckState.Checked ? true : false);
        }

        private void chkListServerRoles_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.ListItem != null)
                e.Value = (e.ListItem as InstallServerRole).ServerRoleName;
        }

        private void txtproductpath_TextChanged(object sender, EventArgs e)
        {
            // With no product selected there is nowhere to store the path, so the edit is not
            // stored.
            if (this.chkListProducts.SelectedIndex < 0)
                return;
            this.InstallController.InstallModel.InstallProducts[this.chkListProducts.SelectedIndex].InstallPath = this.txtproductpath.Text;
        }

        private void btnSelectPath_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.Description = Properties.Resources.SelectErpInstallPatch;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // The path reaches the model only through txtproductpath_TextChanged, and only if
                // a product is selected.
                this.txtproductpath.Text =dialog.SelectedPath;
            }
        }

        #endregion


        #region Interface Method

        public InstallController InstallController { get; set; }

        public void SetVisible()
        {
            this.Visible = (this.InstallController.InstallModel.CurrentStep == InstallStep.SelectProduct);
        }

        #endregion
        private bool _disposed = false;
        #region IDisposable Members

        void IDisposable.Dispose()
        {
            if (!_disposed)
            {
                this.InstallController.InstallModel.PropertyChanged -=
             new PropertyChangedEventHandler(InstallModel_PropertyChanged);

                this.InstallController.InstallModel.ReportInstallProgress -=
                    new EventHandler<EsCloudInstallEventArgs>(InstallModel_ReportInstallProgress);
                // Also removes the validation handler, so the model no longer calls back into this
                // panel for checks.
                this.InstallController.InstallModel.InstallItemCheck -= new EventHandler<EsCloudInstallItemCheckArgs>(InstallModel_InstallItemCheck);
                _disposed = true;
            }
        }
        #endregion
    }
}
