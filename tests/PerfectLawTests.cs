/*
 * Checks the PerfectLaw source from end to end. Each test saves a link config that points at a
 * PerfectLaw export interface, runs a forced ProfileSync, and then compares the workspaces and
 * lookups in State. One test expects the matters to become workspaces and two levels of lookups.
 * The other expects a wrong security key to change nothing.
 */
using Xunit;
using zalreTec.LinkObjects;
using static zalreTec.Tests.TestSetup;

namespace zalreTec.Tests
{
    public class PerfectLawTests
    {
        private static LinkConfig PerfectLawConfig(string securityKey)
        {
            // Adding the key length to the name gives each test its own config (PerfectLaw17 and
            // PerfectLaw5), so the two tests do not share one.
            LinkConfig config = Prepare("PerfectLaw" + securityKey.Length);
            config.SourceType = "PerfectLaw";
            config.PLCompanyId = "DEMO";
            config.PLSecurityKey = securityKey;
            config.BaseURL = "http://127.0.0.1:18480";
            config.UpdateTable = null;
            Save(config);
            return config;
        }

        [Fact]
        public void MattersFromTheExportInterfaceBecomeLookupsAndWorkspaces()
        {
            PerfectLawConfig("demo-security-key");

            new ProfileSync().Execute(force: true);

            Assert.Equal("2001-001 - Charter dispute", Workspace("2001-001").Name);
            Assert.Equal("2002-001 - Supply contract", Workspace("2002-001").Name);
            Assert.Contains(State.Lookups, l => l.AttrNum == 1 && l.Key == "2001" && l.Description == "Harbor Lines");
            Assert.Contains(State.Lookups, l => l.AttrNum == 2 && l.Parent == "2002" && l.Key == "2002-001" && l.Description == "Supply contract");
        }

        [Fact]
        public void WrongSecurityKeyGivesNoMatters()
        {
            PerfectLawConfig("wrong");
            int workspaces = State.Workspaces.Count, lookups = State.Lookups.Count;

            new ProfileSync().Execute(force: true);

            Assert.Equal(workspaces, State.Workspaces.Count);
            Assert.Equal(lookups, State.Lookups.Count);
            Assert.Empty(new Data.PerfectLaw("DEMO", "wrong", "http://127.0.0.1:18480").GetMatters());
        }
    }
}
