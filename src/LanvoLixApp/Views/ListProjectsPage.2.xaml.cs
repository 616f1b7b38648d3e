using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using LanvoLix;
using LanvoLix.Database;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using LanvoLixApp.Utilities;
using Microsoft.Maui.Storage;
using System.IO; // Required for File

namespace LanvoLixApp.Views
{
    public partial class ListProjectsPage : LanvoLixBasePage
    {
        public ListProjectsPage()
        {
            InitializeComponent();
            // ShowDialogAsync is passed in so the view model can open dialogs on this page without
            // holding a reference to it.
            BindingContext = new ListProjectsViewModel(ShowDialogAsync);

            // Fehlgeschlagene Uploads verarbeiten
            _ = Task.Run(() => LanvoLix.API.API_Backups.ProcessFailedUploadsAsync());
        }

        /// <summary>
        /// Resources are looked up on the page first and then in the application; a key found in
        /// neither makes the application lookup throw.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "boolToColor", new BoolToColorConverter() }
            };
            NavigationPage.SetTitleView(this, new PageTitle());

            object GetResource(string key) =>
                Resources.TryGetValue(key, out object? value) ? value : Application.Current!.Resources[key];

            IValueConverter l10n = (IValueConverter)GetResource("L10n");
            Style buttonStyle = (Style)GetResource("ButtonStyle");

            Binding Localized(string key) => new Binding(".", converter: l10n, converterParameter: key);

            Grid rootGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(10),
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Star),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto)
                }
            };

            Label titleLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(titleLabel, 0);
            titleLabel.SetBinding(Label.TextProperty, Localized("ManageProjects"));
            rootGrid.Children.Add(titleLabel);

            BoxView separator = new BoxView
            {
                Color = Colors.Gray,
                HeightRequest = 1
            };
            Grid.SetRow(separator, 1);
            rootGrid.Children.Add(separator);

            Projects = new CollectionView
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Center,
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(CreateProjectItemTemplate)
            };
            Grid.SetRow(Projects, 2);
            Projects.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding("SelectedItem", BindingMode.TwoWay));
            Projects.SelectionChanged += Projects_SelectionChanged;
            rootGrid.Children.Add(Projects);

            ButtonGrid = new Grid
            {
                VerticalOptions = LayoutOptions.End,
                ColumnSpacing = 10,
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto)
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)
                }
            };
            Grid.SetRow(ButtonGrid, 3);

            DeleteProject = new Button { Style = buttonStyle };
            DeleteProject.Clicked += DeleteProject_Clicked;
            Grid.SetColumn(DeleteProject, 0);
            Grid.SetRow(DeleteProject, 0);
            DeleteProject.SetBinding(Button.TextProperty, Localized("DeleteButton"));
            ButtonGrid.Children.Add(DeleteProject);

            ModifyProject = new Button { Style = buttonStyle };
            ModifyProject.Clicked += ModifyProject_Clicked;
            Grid.SetColumn(ModifyProject, 1);
            Grid.SetRow(ModifyProject, 0);
            ModifyProject.SetBinding(Button.TextProperty, Localized("UpdateButton"));
            ButtonGrid.Children.Add(ModifyProject);

            AddProject = new Button { Style = buttonStyle };
            AddProject.Clicked += AddProject_Clicked;
            Grid.SetColumn(AddProject, 2);
            Grid.SetRow(AddProject, 0);
            AddProject.SetBinding(Button.TextProperty, Localized("AddButton"));
            ButtonGrid.Children.Add(AddProject);

            rootGrid.Children.Add(ButtonGrid);

            ManageActivities = new Button
            {
                Margin = new Thickness(0, 10, 0, 0),
                Style = buttonStyle,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(ManageActivities, 4);
            ManageActivities.Clicked += ManageActivities_Clicked;
            ManageActivities.SetBinding(Button.TextProperty, Localized("ManageActivitiesForProject"));
            rootGrid.Children.Add(ManageActivities);

            Content = rootGrid;
        }

        private void DeleteProject_Clicked(object sender, EventArgs e)
        {
            ListProjectsViewModel listProjectsViewModel = (ListProjectsViewModel)BindingContext;
            ConfirmMessage confirmMessage = new(listProjectsViewModel.Resources.GetString("DeleteProject_Title"), listProjectsViewModel.Resources.GetString("DeleteProject_Confirm"), useHTML: true, new Tuple<DialogResultType, string>(DialogResultType.Yes, listProjectsViewModel.Resources.GetString("Yes")), new Tuple<DialogResultType, string>(DialogResultType.No, listProjectsViewModel.Resources.GetString("No")));
            // This Closed handler also deletes on Yes, so one confirmation can reach DeleteProject
            // both here and in the callback below.
            confirmMessage.Closed += (object? sender, PopupClosedEventArgs e) =>
            {
                if (e.Result != null)
                {
                    ConfirmMessage result = (ConfirmMessage)e.Result;
                    if (result.DialogResult == DialogResultType.Yes)
                    {
                        listProjectsViewModel.DeleteProject(listProjectsViewModel.SelectedItem);
                    }
                }
            };
            // The confirmation dialog only opens through this callback, after
            // CheckForActiveProject has checked the selected project's ID; deletion runs only when
            // the popup returns a ConfirmMessage whose result is Yes.
            LocalDatabaseMethods.CheckForActiveProject(listProjectsViewModel.SelectedItem.ProjectID, async () => {
                if (await this.ShowPopupAsync(confirmMessage) is ConfirmMessage result && result.DialogResult == DialogResultType.Yes)
                {
                    listProjectsViewModel.DeleteProject(listProjectsViewModel.SelectedItem);
                }
            });
        }

        private async void ModifyProject_Clicked(object sender, EventArgs e)
        {
            ListProjectsViewModel? listProjectsViewModel = (ListProjectsViewModel?)BindingContext;
            if (listProjectsViewModel is null) return;

            var projectId = listProjectsViewModel.SelectedItem.ProjectID;

            // 1. Get the full, up-to-date project object before creating the view model
            Database.Project? projectToModify = await Database.GetProjectAsync(projectId);

            if (projectToModify is null)
            {
                await DisplayAlert(listProjectsViewModel.Resources.GetString("Error_Title"),
                                   listProjectsViewModel.Resources.GetString("Error_CouldNotFindProjectToModify"),
                                   listProjectsViewModel.Resources.GetString("OK"));
                return;
            }

            // 2. Create and show the modification view model, passing the complete project object
            ModifyProjectPageViewModel modifyProjectViewModel = new ModifyProjectPageViewModel(projectToModify, ShowDialogAsync);

            // Only a ModifyProjectPageViewModel result counts; any other popup result, including
            // null, leaves the list and the logo untouched.
            if (await this.ShowPopupAsync(new ModifyProjectPage(modifyProjectViewModel)) is ModifyProjectPageViewModel result)
            {
                if (result.DialogResult == DialogResultType.Yes)
                {
                    // The list is reloaded before the upload starts, so a failed or slow upload
                    // never keeps the edited project from showing.
                    listProjectsViewModel.ReloadListView(true);

                    // 3. Check for and upload a logo if a new one was selected and saved
                    if (!string.IsNullOrEmpty(result.LogoPath) && File.Exists(result.LogoPath))
                    {
                        try
                        {
                            // The upload uses the attachment record stored for the project rather
                            // than the picked file path, so the stored record decides which file
                            // is sent.
                            Database.AttachmentModel? attModel = await Database.GetAttachmentModel(projectId);
                            if (attModel is not null)
                            {
                                // The empty callback means nothing on this page reacts to the
                                // upload step it signals.
                                await API.API_Backups.UploadBackupMethods.UploadAttachment(attModel, () => { });
                            }
                        }
                        catch (Exception ex)
                        {
                            // The alert is not awaited so the handler can end; an upload failure
                            // shows a message but does not undo the saved project.
                            _ = DisplayAlert("Upload-Fehler", $"Logo konnte nicht hochgeladen werden: {ex.Message}", "OK");
                        }
                    }
                }
            }
        }

        private async void AddProject_Clicked(object sender, EventArgs e)
        {
            ListProjectsViewModel? listProjectsViewModel = (ListProjectsViewModel?)BindingContext;
            if (listProjectsViewModel is null) return;

            // ShowDialogAsync is passed on so the add popup can open its own dialogs through this
            // page.
            if (await this.ShowPopupAsync(new AddProjectPage(ShowDialogAsync)) is AddProjectPageViewModel result)
            {
                if (result.DialogResult == DialogResultType.Yes)
                {
                    listProjectsViewModel.ReloadListView(true);

                    // Check if a project was successfully added and has a logo path
                    if (result.AddedProject?.ProjectID is int projectId && !string.IsNullOrEmpty(result.LogoPath) && File.Exists(result.LogoPath))
                    {
                        try
                        {
                            // Get the new Attachment record with its final DB path
                            Database.AttachmentModel? attModel = await Database.GetAttachmentModel(projectId);
                            if (attModel is not null)
                            {
                                // Upload the image that was already saved in the RepositoryRoot during SaveSelectedFile()
                                await API.API_Backups.UploadBackupMethods.UploadAttachment(attModel, () => { });
                            }
                        }
                        catch (Exception ex)
                        {
                            _ = DisplayAlert("Upload-Fehler", $"Logo konnte nicht hochgeladen werden: {ex.Message}", "OK");
                        }
                    }
                }
            }
        }

        private void ManageActivities_Clicked(object sender, EventArgs e)
        {
            ListProjectsViewModel? listProjectsViewModel = (ListProjectsViewModel?)BindingContext;
            // The callback reloads the list whenever the activities view model raises it, so
            // changed activities show up here.
            ManageActivitiesViewModel manageActivitiesViewModel = new(listProjectsViewModel.SelectedItem.ProjectID, (s, e) => listProjectsViewModel.ReloadListView(true));
            this.ShowPopupAsync(new ManageActivitiesPage(manageActivitiesViewModel));
        }
    }
}
