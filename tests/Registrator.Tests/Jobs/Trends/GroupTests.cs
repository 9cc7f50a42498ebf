using System;
using System.Linq;
using System.Threading;
using Registrator.Core;
using Registrator.Tests.Start;
using Registrator.UI.ViewModels;
using Xunit;

namespace Registrator.Tests.Jobs.Trends
{
    [Collection("App")]
    public class GroupTests
    {
        private readonly AppFixture app;

        public GroupTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// From the tiles' group dialog a group is added with chosen channels (an empty name is refused),
        /// chosen (the tiles and the trends then show just its channels), renamed (a name that exists is refused)
        /// and deleted (the first group, all channels, is the current one again).
        /// </summary>
        [Fact]
        public void AddChooseRenameDeleteGroup_TilesAndTrendsShowItsChannels()
        {
            var main = TrendsRig.MainScreen(app);
            TrendsRig.Ensure(app);
            var groups = app.IoC.Resolve<IGroupManager>();
            var first = groups.GetAll().First();
            var chosen = new[] { TrendsRig.TrendChannel.Number, TrendsRig.StatsChannel.Number };
            var name = "Группа " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var tiles = TrendsRig.ShowTiles(app, main);

            // Add: an empty name is refused; a name and two channels make the group.
            var edit = OpenGroup(tiles, dialog => dialog.AddGroupCommand());
            Assert.False(edit.IsEditPage);
            AppFixture.WaitUntil(() => edit.Channels.Any(c => c.ChannelNumber == TrendsRig.StatsChannel.Number), "channels listed");
            foreach (var channel in edit.Channels.Where(c => chosen.Contains(c.ChannelNumber)))
            {
                channel.IsSelected = true;
            }

            Refused(edit, "Поле не заполнено");
            Assert.DoesNotContain(groups.GetAll(), g => g.Name == name);
            edit.NameGroup.Value = name;
            tiles = TrendsRig.Next<ChannelsViewModel>(app, () => TrendsRig.Press(edit.SaveCommand));
            var group = groups.GetAll().Single(g => g.Name == name);
            Assert.Equal(chosen.OrderBy(n => n), group.ChannelNumbers.OrderBy(n => n));

            // Choose it: the tiles and the trends show its channels.
            AppFixture.WaitUntil(() => !tiles.IsLoadingData, "tiles loaded");
            TrendsRig.Press(tiles.SelectGroupCommand);
            var groupDialog = app.WaitForShown<DialogGroupsViewModel>();
            groupDialog.Groups.Single(g => g.Name == name).SelectCommand();
            AppFixture.WaitUntil(() => tiles.ActualGroupName == name && TrendsRig.Shown(tiles.Channels).Select(c => c.Number).OrderBy(n => n).SequenceEqual(chosen.OrderBy(n => n)),
                "tiles of the group");
            Assert.Equal(group.Id, groups.ActualGroup.Id);
            var trends = TrendsRig.ShowTrends(app, main);
            Assert.Equal(name, trends.ActualGroupName);
            Assert.Equal(chosen.OrderBy(n => n), trends.Channels.Select(c => c.Number).OrderBy(n => n));
            Assert.Equal(chosen.OrderBy(n => n), trends.ChartData.ListGroupChannel.Select(n => (int)n).OrderBy(n => n));
            tiles = TrendsRig.ShowTiles(app, main);

            // Rename: a name another group has is refused.
            edit = OpenGroup(tiles, dialog => dialog.Groups.Single(g => g.Name == name).EditCommand());
            Assert.True(edit.IsEditPage);
            AppFixture.WaitUntil(() => edit.NameGroup.Value == name, "group loaded");
            Assert.Equal(chosen.OrderBy(n => n), edit.Channels.Where(c => c.IsSelected).Select(c => c.ChannelNumber).OrderBy(n => n));
            edit.NameGroup.Value = first.Name;
            Refused(edit, "Группа с данным именем уже зарегистрирована");
            Assert.Equal(name, groups.GetAll().Single(g => g.Id == group.Id).Name);
            edit.NameGroup.Value = name + " новая";
            tiles = TrendsRig.Next<ChannelsViewModel>(app, () => TrendsRig.Press(edit.SaveCommand));
            Assert.Equal(name + " новая", groups.GetAll().Single(g => g.Id == group.Id).Name);
            AppFixture.WaitUntil(() => tiles.ActualGroupName == name + " новая", "tiles of the renamed group");

            // Delete: the first group is the current one again.
            AppFixture.WaitUntil(() => !tiles.IsLoadingData, "tiles loaded");
            edit = OpenGroup(tiles, dialog => dialog.Groups.Single(g => g.Id == group.Id).EditCommand());
            TrendsRig.Press(edit.DeleteCommand);
            var question = app.WaitForShown<QuestionDialogViewModel>();
            tiles = TrendsRig.Next<ChannelsViewModel>(app, () => question.PositiveClick());
            Assert.DoesNotContain(groups.GetAll(), g => g.Id == group.Id);
            Assert.Equal(first.Id, groups.ActualGroup.Id);
            Assert.Equal(first.Name, tiles.ActualGroupName);
        }

        /// <summary>The tiles' group button, then the dialog's action that opens the group page.</summary>
        private GroupEditViewModel OpenGroup(ChannelsViewModel tiles, Action<DialogGroupsViewModel> action)
        {
            TrendsRig.Press(tiles.SelectGroupCommand);
            var dialog = app.WaitForShown<DialogGroupsViewModel>();
            var edit = TrendsRig.Next<GroupEditViewModel>(app, () => action(dialog));
            Assert.DoesNotContain(dialog, app.ShownViewModels);
            return edit;
        }

        /// <summary>Save shows the error message; the user closes it.</summary>
        private void Refused(GroupEditViewModel edit, string error)
        {
            var message = TrendsRig.Next<MessageDialogViewModel>(app, () => TrendsRig.Press(edit.SaveCommand));
            Assert.Equal(error, message.Message);
            message.ButtonClick();
            AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(message), "message closed");
            Assert.Contains(edit, app.ShownViewModels);
        }
    }
}
