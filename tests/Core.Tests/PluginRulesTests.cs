using System.Collections.ObjectModel;
using System.Linq;
using Xunit;
using Zentelix.EsClient.Appilication;

namespace Core.Tests
{
    public class PluginRulesTests
    {
        private static CustomerAgreementState State(bool registered, bool actived, bool ux = false)
        {
            return new CustomerAgreementState { Registered = registered, Actived = actived, AgreeToUxImproving = ux };
        }

        [Theory]
        [InlineData(PluginType.Base, true, true, false, true)]
        [InlineData(PluginType.Warning, true, false, false, false)]
        [InlineData(PluginType.Customer, false, true, false, false)]
        [InlineData(PluginType.Data, false, false, false, true)]
        [InlineData(PluginType.Debug, false, false, false, true)]
        [InlineData(PluginType.UxImproving, true, true, false, false)]
        [InlineData(PluginType.UxImproving, true, true, true, true)]
        public void AgreementGatesPluginCategories(PluginType type, bool registered, bool actived, bool ux, bool expected)
        {
            Assert.Equal(expected, PluginConfigHelper.CheckEnableByAgreement(State(registered, actived, ux), type));
        }

        private static Collection<CurrentProduct> Installed()
        {
            return new Collection<CurrentProduct>
            {
                new CurrentProduct { ProductCode = "E10", CustomerCode = "C", ServerRoles = new Collection<string> { "AP" } },
                new CurrentProduct { ProductCode = "HR", CustomerCode = "C", ServerRoles = new Collection<string> { "DB" } }
            };
        }

        private static Collection<EnableProduct> Enable(string code, string role)
        {
            return new Collection<EnableProduct> { new EnableProduct { ProductCode = code, EnableServerRoles = new Collection<string> { role } } };
        }

        [Fact]
        public void ProductMustBeAuthorisedAndRoleMustMatch()
        {
            Collection<Product> products;
            Assert.True(PluginConfigHelper.TryGetPluginExecuteProducts(Installed(), Enable("E10", "AP"), new Collection<string> { "E10" }, out products));
            Assert.Equal("E10", products.Single().ProductCode);
            Assert.False(PluginConfigHelper.TryGetPluginExecuteProducts(Installed(), Enable("HR", "DB"), new Collection<string> { "E10" }, out products));
            Assert.False(PluginConfigHelper.TryGetPluginExecuteProducts(Installed(), Enable("E10", "DB"), new Collection<string> { "E10" }, out products));
        }

        [Fact]
        public void AllProductsIgnoreAuthorisationButNotRoles()
        {
            Collection<Product> products;
            Assert.True(PluginConfigHelper.TryGetPluginExecuteProducts(Installed(), Enable("ALL", "DB"), new Collection<string>(), out products));
            Assert.Equal("HR", products.Single().ProductCode);
        }
    }
}
