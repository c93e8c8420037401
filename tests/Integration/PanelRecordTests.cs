/*
 * Builds messages with the factory for the shipped ats.classic.drv driver and feeds them to the
 * classic command state objects, checking how area and zone records become retrieved items. The
 * range tests show how many areas one request may reach, and TextProvider is checked against the
 * shipped word file. xUnit creates a new instance per test, so each test gets its own factory.
 */
using System.IO;
using Ace;
using DalvaVan.MasterPanel.Integration.Implementation;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Area;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.AreaStatus;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Zone;
using Xunit;

namespace MasterPanel.Tests.Integration
{
    /// <summary>
    /// The rules a sync rests on for areas, read from messages made by the shipped classic driver
    /// through the factory 004 itself loads.
    /// </summary>
    public sealed class PanelRecordTests
    {
        readonly IMessageFactory factory;

        public PanelRecordTests()
        {
            // ForDriver is given a bare file name, so the current directory is first set to the
            // output folder; the change applies to the whole process.
            Directory.SetCurrentDirectory(System.AppDomain.CurrentDomain.BaseDirectory);
            factory = new MessageFactoryProvider().ForDriver("ats.classic.drv");
        }

        IMessage Status(int code)
        {
            // A status message carrying one code; in the tests below, code 1 is accepted with no
            // record and code 8 is refused.
            IMessage status = factory.CreateMessage("status");
            status.SetProperty("code", 0, code);
            return status;
        }

        [Fact]
        public void AreaRequestsReachEverySixteenAreasAndNoFurther()
        {
            // A request may start and end anywhere from 1 to 16; area 17, or a status range that
            // reaches 17, cannot be built.
            Assert.True(new AreaRequestCmdStateObject { Starting = 1, Ending = 1 }.CanBuildRequest());
            Assert.True(new AreaRequestCmdStateObject { Starting = 16, Ending = 16 }.CanBuildRequest());
            Assert.False(new AreaRequestCmdStateObject { Starting = 17, Ending = 17 }.CanBuildRequest());
            Assert.True(new AreaStatusRequestCmdStateObject { Starting = 1, Ending = 16 }.CanBuildRequest());
            Assert.False(new AreaStatusRequestCmdStateObject { Starting = 1, Ending = 17 }.CanBuildRequest());
        }

        [Fact]
        public void AreaRecordGivesTheAreaWhileABareAckLeavesItAbsentAndANackFails()
        {
            IMessage record = factory.CreateMessage("area:record");
            record.SetProperty("area", 0, 2);
            record.SetProperty("text-word", 0, 4);
            record.SetProperty("entry-time", 0, 30);
            record.SetProperty("exit-time", 0, 45);
            var area = new AreaRequestCmdStateObject { Starting = 2, Ending = 2 };

            // Each record property maps to one AreaInfo member, so area 2, word 4, entry 30 and
            // exit 45 come back as AreaId 2, Name 4, EntryTime 30 and ExitTime 45.
            Assert.True(area.SetFromMessage(record));
            AreaInfo info = Assert.Single(area.RetrievedItems);
            Assert.Equal(new object[] { 2, 4, 30, 45 }, new object[] { info.AreaId, info.Name, info.EntryTime, info.ExitTime });

            var absent = new AreaRequestCmdStateObject { Starting = 3, Ending = 3 };
            // A status with code 1 is accepted but adds no record, so RetrievedItems stays null
            // instead of becoming empty, while code 8 makes SetFromMessage return false.
            Assert.True(absent.SetFromMessage(Status(1)));
            Assert.Null(absent.RetrievedItems);
            Assert.False(new AreaRequestCmdStateObject { Starting = 3, Ending = 3 }.SetFromMessage(Status(8)));
        }

        [Fact]
        public void AreaStatusRowsBelongToConsecutiveAreasFromTheFirstOne()
        {
            IMessage response = factory.CreateMessage("area-status:response");
            // Only the first row carries an area number, 5; the rows after it are numbered 6 and 7
            // by counting on, and the armed and alarms flags set in the message come out on areas
            // 6 and 7.
            response.Count = 3;
            response.SetProperty("area", 0, 5);
            response.SetProperty("armed", 2, true);
            response.SetProperty("alarms", 3, true);
            var status = new AreaStatusRequestCmdStateObject { Starting = 5, Ending = 7 };

            Assert.True(status.SetFromMessage(response));

            Assert.Equal(new[] { 5, 6, 7 }, status.RetrievedItems.ConvertAll(s => s.AreaId));
            Assert.Equal(new[] { false, true, false }, status.RetrievedItems.ConvertAll(s => s.Armed));
            Assert.Equal(new[] { false, false, true }, status.RetrievedItems.ConvertAll(s => s.Alarms));
        }

        [Fact]
        public void ZoneRecordAssignsTheZoneToEveryFlaggedAreaUpToSixteen()
        {
            IMessage record = factory.CreateMessage("zone:record");
            record.SetProperty("zone", 0, 4);
            record.SetProperty("type", 0, 1);
            // Each area.N flag set on the record adds area N, so flags on 2 and 16 give
            // AssignedAreas 2 and 16, and area.16, the last of the sixteen, is included.
            record.SetProperty("area.2", 0, true);
            record.SetProperty("area.16", 0, true);
            var zone = new ZoneInfoCmdStateObject { Starting = 4, Ending = 4 };

            Assert.True(zone.SetFromMessage(record));

            Assert.Equal(new[] { 2, 16 }, Assert.Single(zone.RetrievedItems).AssignedAreas);
        }

        [Fact]
        public void DefinedWordsComeFromTheShippedWordFileAndUnknownOnesAreEmpty()
        {
            // GetWord(3) is found in the word file, while 700 has no entry and comes back as an
            // empty string, not null and not an exception.
            var words = new DalvaVan.MasterPanel.Integration.Implementation.Classic.TextProvider.TextProvider(null);

            Assert.Equal("Office", words.GetWord(3));
            Assert.Equal(string.Empty, words.GetWord(700));
        }
    }
}
