/*
 * Builds the installer's wizard pages and refreshes them whenever the install model's current step
 * changes. The constructor subscribes to the model's PropertyChanged event. AddDefaultPanels then
 * creates each page hidden and docked to fill the given container, and registers it both in that
 * container and in a name-keyed dictionary. On a step change the handler walks the dictionary and
 * calls SetVisible on every page, except when the new step is SelectProduct. Dispose detaches the
 * handler so the model no longer calls back into this object.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System;

namespace Zentelix.EsCloud.Install{
    public class PanelManager : IDisposable{
        /// <summary>
        /// Keyed by page class name; only the step handler reads it, so the pages added here are
        /// the ones refreshed on step changes.
        /// </summary>
        private readonly Dictionary<string, IInstallPanel> _panels = new Dictionary<string, IInstallPanel>();
        private readonly InstallController _installController;

        private bool disposed = false;

        public PanelManager(InstallController installController){
            _installController = installController;
            // Subscribing here means step changes raised before AddDefaultPanels runs reach an
            // empty dictionary and do nothing.
            _installController.InstallModel.PropertyChanged += new PropertyChangedEventHandler(InstallModel_CurrentSetpChanged);
        }

        /// <summary>
        /// Runs for every model property change; sender is cast to InstallModel, so only that model
        /// should raise this event.
        /// </summary>
        private void InstallModel_CurrentSetpChanged(object sender, PropertyChangedEventArgs e) {
            if(e.PropertyName != "CurrentStep") return;
            // Steps are compared through their ToString text; when the model moves to
            // SelectProduct no page is refreshed.
            if(InstallStep.SelectProduct.ToString().Equals(((InstallModel)sender).CurrentStep.ToString())) return;
            foreach (IInstallPanel panel in _panels.Values){
                panel.SetVisible();
            }
        }

        /// <summary>
        /// Meant to be called once: Dictionary.Add throws ArgumentException on a repeated key, so a
        /// second call fails on "MainPanel" after creating that page but before adding it to the
        /// container. Every page starts hidden and shares the same controller.
        /// </summary>
        public void AddDefaultPanels(Control panelContainer){
            MainPanel mainPanel = new MainPanel(_installController){ 
                Visible = false,
                Dock = DockStyle.Fill,
            };
            _panels.Add("MainPanel", mainPanel);
            // Adding to Controls makes the container the page's WinForms parent, so the page is
            // disposed along with the container.
            panelContainer.Controls.Add(mainPanel);

            SelectPathPanel selectPath = new SelectPathPanel(_installController){ 
                Visible = false,
                Dock = DockStyle.Fill,
            };
            _panels.Add("SelectPathPanel", selectPath);
            panelContainer.Controls.Add(selectPath);

            SelectComponentPanel selectComponent = new SelectComponentPanel(_installController){ 
                Visible = false,
                Dock = DockStyle.Fill,
            };
            _panels.Add("SelectComponentPanel", selectComponent);
            panelContainer.Controls.Add(selectComponent);

            SelectProductPanel selectProduct = new SelectProductPanel(_installController){ 
                Visible = false,
                Dock = DockStyle.Fill,
            };
            _panels.Add("SelectProductPanel", selectProduct);
            panelContainer.Controls.Add(selectProduct);

            ProxyServerConfigurationPanel proxyServerConfiguration = new ProxyServerConfigurationPanel(_installController){ 
                Visible = false, 
                Dock = DockStyle.Fill,
            };
            _panels.Add("ProxyServerConfigurationPanel", proxyServerConfiguration);
            panelContainer.Controls.Add(proxyServerConfiguration);

            SelectSettingCenterPanel selectSettingCenter = new SelectSettingCenterPanel(_installController){ 
                Visible = false,
                Dock = DockStyle.Fill,
            };
            _panels.Add("SelectSettingCenterPanel", selectSettingCenter);
            panelContainer.Controls.Add(selectSettingCenter);

            WarningPanel warningPanel = new WarningPanel(_installController){ 
                Visible = false,
                Dock = DockStyle.Fill,
            };
            _panels.Add("WarningPanel", warningPanel);
            panelContainer.Controls.Add(warningPanel);

            InstallProcessPanel installProcess = new InstallProcessPanel(_installController){ 
                Visible = false, 
                Dock = DockStyle.Fill,
            };
            _panels.Add("InstallProcessPanel", installProcess);
            panelContainer.Controls.Add(installProcess);

            InstallResultPanel installResult = new InstallResultPanel(_installController){ 
                Visible = false, 
                Dock = DockStyle.Fill,
            };
            _panels.Add("InstallResultPanel", installResult);
            panelContainer.Controls.Add(installResult);
        }

        /// <summary>
        /// Only unhooks the model event, guarded by the flag so repeated calls do nothing; the
        /// pages stay with their container.
        /// </summary>
        public void Dispose() {
            if (!disposed) {
                _installController.InstallModel.PropertyChanged -= InstallModel_CurrentSetpChanged;
                disposed = true;
            }
        }
    }
}
