// Stand-in for the framework's System.Configuration.Install.Installer and InstallerCollection,
// which do nothing under Mono. An installer runs its nested installers (Installers) with its own
// Context: Install and Commit in order, Rollback and Uninstall in reverse order. Each nested
// installer keeps its own state dictionary inside its parent's.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace System.Configuration.Install
{
    public class Installer : Component
    {
        private const string NestedStatesKey = "_reserved_nestedSavedStates";

        public Installer()
        {
            Installers = new InstallerCollection(this);
        }

        public InstallContext Context { get; set; }

        public InstallerCollection Installers { get; }

        public Installer Parent { get; set; }

        public virtual void Install(IDictionary stateSaver)
        {
            if (stateSaver == null)
            {
                throw new ArgumentException("stateSaver");
            }
            var states = new IDictionary[Installers.Count];
            stateSaver[NestedStatesKey] = states;
            for (int i = 0; i < Installers.Count; i++)
            {
                states[i] = new Hashtable();
                Installers[i].Context = Context;
                Installers[i].Install(states[i]);
            }
        }

        public virtual void Commit(IDictionary savedState)
        {
            for (int i = 0; i < Installers.Count; i++)
            {
                Installers[i].Context = Context;
                Installers[i].Commit(NestedState(savedState, i));
            }
        }

        public virtual void Rollback(IDictionary savedState)
        {
            for (int i = Installers.Count - 1; i >= 0; i--)
            {
                Installers[i].Context = Context;
                Installers[i].Rollback(NestedState(savedState, i));
            }
        }

        /// <summary>Uninstalls every nested installer even when one fails, then throws the first failure.</summary>
        public virtual void Uninstall(IDictionary savedState)
        {
            Exception first = null;
            for (int i = Installers.Count - 1; i >= 0; i--)
            {
                try
                {
                    Installers[i].Context = Context;
                    Installers[i].Uninstall(NestedState(savedState, i));
                }
                catch (Exception ex)
                {
                    Context?.LogMessage("An exception occurred while uninstalling: " + ex.Message);
                    first = first ?? ex;
                }
            }
            if (first != null)
            {
                throw new InvalidOperationException("Uninstall failed.", first);
            }
        }

        /// <summary>The state saved by Install for nested installer i, or a fresh one (an
        /// uninstall from a new process has none).</summary>
        private IDictionary NestedState(IDictionary savedState, int i)
        {
            var states = savedState?[NestedStatesKey] as IDictionary[];
            return states != null && i < states.Length && states[i] != null ? states[i] : new Hashtable();
        }
    }

    public class InstallerCollection : Collection<Installer>
    {
        private readonly Installer _owner;

        internal InstallerCollection(Installer owner)
        {
            _owner = owner;
        }

        public void AddRange(Installer[] value)
        {
            foreach (var installer in value)
            {
                Add(installer);
            }
        }

        protected override void InsertItem(int index, Installer item)
        {
            item.Parent = _owner;
            base.InsertItem(index, item);
        }
    }
}
