/*
 * Checks sign-in outcomes and the conversion of access strings. Two tests clear Authentication so
 * that the stored refresh token is the means of sign-in, then run a forced ProfileSync. They read
 * the outcome from the prepared table's Result column, from Messages and from the synced
 * workspaces. The second of these then switches to client authentication against another
 * repository. The last test calls NetDocuments.ConvertAccessStringToACL directly.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using zalreTec.Authentication;
using zalreTec.Data;
using zalreTec.LinkObjects;
using zalreTec.NDObjects;
using static zalreTec.Tests.TestSetup;

namespace zalreTec.Tests
{
    public class SignInTests
    {
        [Fact]
        public void StoredRefreshTokenSignsIn()
        {
            LinkConfig config = Prepare("RefreshToken", new[] { "8001", "Gray & Co", "8001-001", "Patent", null });
            config.Authentication = null;
            Save(config);
            Token.StoreToken("demo-refresh-token");

            new ProfileSync().Execute(force: true);

            Assert.Equal(new[] { "Success" }, Sql("SELECT Result FROM RefreshToken"));
            Assert.NotNull(Workspace("8001-001"));
        }

        [Fact]
        public void RefusedSignInsAreLoggedAndSyncNothing()
        {
            LinkConfig config = Prepare("Refused", new[] { "8002", "Hale", "8002-001", "Claim", null });
            config.Authentication = null;
            Save(config);
            Token.StoreToken("not-a-token");

            new ProfileSync().Execute(force: true);

            Assert.Contains("Error message Invalid NetDocs refresh token. Run in interactive mode to resolve.", Messages);
            // After the refused sign-in the prepared row's Result stays null, whereas the good
            // sign-in in the test above gives Success.
            Assert.Equal(new string[] { null }, Sql("SELECT Result FROM Refused"));

            config.Authentication = "Client";
            config.RepositoryID = "CA-OTHER";
            Save(config);

            new ProfileSync().Execute(force: true);

            Assert.Contains("Error message Cabinet NG-DEMO: Unauthorized", Messages);
            Assert.Null(Workspace("8002-001"));
        }

        [Fact]
        public void AccessStringsBecomeAcls()
        {
            NetDocuments netDocs = new NetDocuments();
            List<RepositoryUser> users = new List<RepositoryUser> { new RepositoryUser { ID = "DUCOT_1", Name = "jdoe" } };
            List<RepositoryGroup> groups = new List<RepositoryGroup> { new RepositoryGroup { ID = "NG-LIT", Name = "Litigation" } };

            Assert.Empty(netDocs.ConvertAccessStringToACL("", null, null));
            // Without user and group lists, each principal stays as it is named, and a leading !
            // is not kept in the principal.
            Assert.Equal(new[] { "jdoe:VES", "Litigation:N" },
                netDocs.ConvertAccessStringToACL("!jdoe|VES;Litigation|N", null, null).Select(a => a.Principal + ":" + a.Rights));
            // With the lists, names that are found map to their IDs (jdoe to DUCOT_1, Litigation
            // to NG-LIT). A name in neither list, such as nobody, is kept as written.
            Assert.Equal(new[] { "DUCOT_1:VESA", "NG-LIT:V", "nobody:V" },
                netDocs.ConvertAccessStringToACL("jdoe|VESA;Litigation|V;nobody|V", users, groups).Select(a => a.Principal + ":" + a.Rights));
        }
    }
}
