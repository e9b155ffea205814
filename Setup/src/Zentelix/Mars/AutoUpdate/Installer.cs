/*
 * Defines the install sequence that concrete installers fill in. Install calls BeforeInstall,
 * InstallCore and AfterInstall in that order. The first exception stops the sequence and runs
 * RollBack, so every failure leaves Install as a SetupException. RollBack can therefore run after
 * any of the three steps and must handle partial work.
 */
using System;

namespace Zentelix.Mars.AutoUpdate
{
    public abstract class Installer
    {
        protected readonly string _newBaseDirectory;
        protected readonly string _oldBaseDirectory;

        public Installer(string oldBaseDirectory, string newBaseDirectory)
        {
            _oldBaseDirectory = oldBaseDirectory;
            _newBaseDirectory = newBaseDirectory;
        }

        protected abstract void BeforeInstall();

        protected abstract void InstallCore();

        protected abstract void AfterInstall();

        protected abstract void RollBack();

        public void Install()
        {
            try
            {
                this.BeforeInstall();

                this.InstallCore();

                this.AfterInstall();
            }
            catch (Exception ex)
            {
                try
                {
                    this.RollBack();
                }
                catch (Exception rollbackEx)
                {
                    var sb = new System.Text.StringBuilder("Install Error InnerException:");
                    sb.AppendLine();
                    sb.AppendLine(ex.ToString());
                    sb.Append("RollBack Error.");

                    // When rollback fails, the rollback error becomes the inner exception and the
                    // install error survives only as text in the message.
                    throw new SetupException(sb.ToString(), rollbackEx, true);
                }
                // When rollback succeeds, the original install error is the inner exception and
                // IsRollbackFail stays false.
                throw new SetupException("Install Error,RollBack Successfuly.", ex);
            }
        }
    }
}
