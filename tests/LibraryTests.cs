using System;
using System.Data;
using System.Linq;
using HostServices;
using Xunit;

namespace HostServices.Tests
{
    public class DefaultLibraryTests
    {
        [Fact]
        public void NewLibraryIsFilledWithTheEnglishDefaultDataAndSaysSo()
        {
            var client = new RecordingClient();
            Notifications.NotificationsManager.AddNotificationClient(client);
            try
            {
                Services sv = TestDb.Open(TestDb.NewFile());
                DataSet ds = sv.LoadData(Guid.Empty, null, new[] { DataItem.diUnitAliases, DataItem.diParameters }, null, null);

                Assert.Contains(ds.Tables[0].Rows.Cast<DataRow>(), r => r["Unit"].ToString() == "m2" && r["UnitAlias"].ToString() == "m²");
                Assert.Contains(ds.Tables[1].Rows.Cast<DataRow>(), r => r["MPDescr"].ToString() == "Width");
                Assert.Contains("ltcDefaultDataLoaded", client.Received);
            }
            finally
            {
                Notifications.NotificationsManager.RemoveNotificationClient(client);
            }
        }
    }
}
