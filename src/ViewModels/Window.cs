/*
 * Acts as the view model behind the launcher's main window, exposing bindable state and commands
 * that the constructor builds as lambdas over that state. Pages for connections, client settings,
 * kit contents and debugging are opened by loading their data into properties first and then
 * navigating. The matching apply commands write the choices back and navigate to null. File checks
 * go through RunCheck, which runs a FileLocal action on a worker task and receives progress
 * through its Communication and ActionState events, marshalled onto the window dispatcher. Several
 * setters drive other properties: download value refreshes the percentage, ErrorMessage toggles
 * the error layer, and LayoutStartClient and LayoutProgressBar each flip a partner layer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Data.SQLite;
using System.Management;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml.Serialization;
using Launcher.Models;
using Launcher.Models.Common;
using Launcher.Utils;
using Launcher.Utils.Database;
using Launcher.Utils.FileManager;
using Launcher.Utils.Navigation;
using Launcher.ViewModels.Base;

namespace Launcher.ViewModels {
    public class Window : ViewModelBase, INavigationAware {
        /// <summary>
        /// Commands are created once here and never replaced, so bindings made after construction
        /// see these instances unless a setter reassigns them.
        /// </summary>
        public Window(MainWindow window, INavigationManager navigation = null) : base(window, navigation) {
            LauncherHideApplication = new RelayCommand(o => MainWindow.WindowState = WindowState.Minimized);
            LauncherCloseApplication = new RelayCommand(o => {
                // The Discord connection is closed before the application shuts down.
                DiscordManager.Close();
                Application.Current.Shutdown();
            });
            // The three check commands differ only in the action handed to RunCheck, so they share
            // its layer switching, progress wiring and error handling.
            FullResyncClient = new RelayCommand(o => RunCheck(file => file.FoundClient()));
            FastResyncClient = new RelayCommand(o => RunCheck(file => {
                // The memory database is saved before the using block disposes it, so the
                // size-based update is persisted inside the worker task.
                using (var memory = new DatabaseMemory()) {
                    file.UpdateDatabaseBySize(memory);
                    memory.Save();
                }
            }));
            // Retrying a check is the same command instance as the fast resync.
            ReplayCheckingClient = FastResyncClient;
            CopyClient = new RelayCommand(o => RunCheck(file => file.CopyClient()));
            // The command parameter is turned into a string and started as a process, so the
            // binding must pass a non-null link or path.
            NavigationLink = new RelayCommand(o => System.Diagnostics.Process.Start(o.ToString()));
            // Social and news links reuse the same command as NavigationLink.
            SocialLink = NavigationLink;
            NewsOpenInBrowser = NavigationLink;
            ChangeClientType = new RelayCommand(o => {
                // Toggles between the two client types; any value other than "main" also switches
                // to "main".
                LauncherSettings.ClientType = LauncherSettings.ClientType == "main" ? "pts" : "main";
                // The game folder follows the new type, read from the "folder" config entry keyed
                // by that type.
                LauncherManager.GameFolder = DatabaseSettings.GetConfig("folder", LauncherSettings.ClientType);
                // The button title reads LChangeClientTypeSet while the type is "main" and
                // LChangeClientTypeUnset otherwise, matching the field's initial value.
                TitleChangeClientType = App.GetLangString(LauncherSettings.ClientType == "main" ? "LChangeClientTypeSet" : "LChangeClientTypeUnset");
            });
            HoverEnterGridAccountMenuModalWindow = new RelayCommand(o => VisibilityAccountMenu = Visibility.Visible);
            HoverLeaveGridAccountMenuModalWindow = new RelayCommand(o => VisibilityAccountMenu = Visibility.Hidden);
            HoverEnterOptionsModalWindow = new RelayCommand(o => VisibilityOptions = Visibility.Visible);
            HoverLeaveOptionsModalWindow = new RelayCommand(o => VisibilityOptions = Visibility.Hidden);
            // Raising the news block to 40 puts it above its resting value of 30 while hovered;
            // leaving restores 30.
            MoreShowNewsEnter = new RelayCommand(o => NewsBlockZIndex = 40);
            MoreShowNewsLeave = new RelayCommand(o => NewsBlockZIndex = 30);
            OpenSettingClientWindow = new RelayCommand(o => {
                // Both proxy lists are loaded from the same query when the connections page opens,
                // so they reflect the database at that moment.
                ClientProxies = DatabaseSettings.GetProxies();
                FileProxies = DatabaseSettings.GetProxies();
                // The active proxy is preselected; with none active the selection is null and
                // ConnectionsButtonSet does nothing.
                SelectedClientProxy = ClientProxies.FirstOrDefault(proxy => proxy.Active);
                Navigation.Navigate(new Controls.Pages.Connections());
            });
            OpenClientSettings = new RelayCommand(o => {
                // The dictionary indexer throws KeyNotFoundException, so GetSettings must supply
                // "videocard", "width", "height" and "windowmode" keys.
                Dictionary<string, string> settings = ClientSettings.GetSettings();
                List<Videocard> videocards = ClientSettings.GetVideocards();
                // Falls back to the first listed card when the configured code is absent; First
                // throws if GetVideocards returns an empty list.
                _videocard = videocards.FirstOrDefault(card => card.Code == settings["videocard"]) ?? videocards.First();
                NameVideocard = _videocard.Name;
                // The resolution list is rebuilt from the system each time the page opens.
                ClientSettingResolutionList = GetResolutions();
                // Matches the stored width and height as strings; for width "1920" and height
                // "1080" the 1920x1080 entry is chosen, and with no match the selection is null.
                ClientSettingResolution = ClientSettingResolutionList.FirstOrDefault(r => r.Width.ToString() == settings["width"] && r.Height.ToString() == settings["height"]);
                // Only the string "1" counts as window mode; "0" or any other text means
                // fullscreen.
                ClientSettingWindowMode = settings["windowmode"] == "1";
                Navigation.Navigate(new Controls.Pages.ClientSettings());
            });
            OpenClientKitContents = new RelayCommand(o => {
                SetSoundList = DatabaseSettings.GetSets("sound");
                SetUIList = DatabaseSettings.GetSets("ui");
                SelectedSound = SetSoundList.FirstOrDefault(set => set.Active);
                SelectedUI = SetUIList.FirstOrDefault(set => set.Active);
                Navigation.Navigate(new Controls.Pages.ClientKitContents());
            });
            ShowDebugWindow = new RelayCommand(o => {
                // InBuilding stays true while the device list is built from the video card names
                // and drops back before the page is shown.
                InBuilding = true;
                DeviceList = new ObservableCollection<Devices>(ClientSettings.GetVideocards().Select(card => new Devices { Name = card.Name }));
                InBuilding = false;
                Navigation.Navigate(new Controls.Pages.Debug());
            });
            ChangeAccount = new RelayCommand(o => Navigation.Navigate(new Controls.Pages.Security()));
            // Navigating to null leaves the current page without saving anything.
            ButtonCancel = new RelayCommand(o => Navigation.Navigate(null));
            ClientSettingsApply = new RelayCommand(o => {
                // The settings are re-read so keys not edited on this page are written back
                // unchanged.
                Dictionary<string, string> settings = ClientSettings.GetSettings();
                // A null resolution, when the stored size matched no system mode and the user
                // picked none, keeps the stored width and height.
                if (ClientSettingResolution != null) {
                    settings["width"] = ClientSettingResolution.Width.ToString();
                    settings["height"] = ClientSettingResolution.Height.ToString();
                }
                // Written as "1" or "0", the same encoding OpenClientSettings reads.
                settings["windowmode"] = ClientSettingWindowMode ? "1" : "0";
                // Relies on OpenClientSettings having run first, since _videocard is only assigned
                // there.
                settings["videocard"] = _videocard.Code;
                ClientSettings.SetSettings(settings);
                Navigation.Navigate(null);
            });
            ClientKitContentsButtonSet = new RelayCommand(o => {
                // Each set is activated only if one is selected, so a null sound or UI selection
                // leaves that kind unchanged.
                if (SelectedSound != null) DatabaseSettings.ActivateSet(SelectedSound);
                if (SelectedUI != null) DatabaseSettings.ActivateSet(SelectedUI);
                Navigation.Navigate(null);
            });
            ConnectionsButtonSet = new RelayCommand(o => {
                // Without a selection the command returns without navigating, leaving the
                // connections page open.
                if (SelectedClientProxy == null) return;
                // The proxy is put into use, its id is handed to Connection, and then it is marked
                // active in the database.
                SelectedClientProxy.Use();
                Connection.SetProxyCode(SelectedClientProxy.Id);
                DatabaseSettings.ActivateProxy(SelectedClientProxy);
                Navigation.Navigate(null);
            });
            // The null check covers the case where the debug page has never been opened and
            // DeviceList was never built.
            DeviceAllDelete = new RelayCommand(o => DeviceList?.Clear());
        }

        #region Свойства

        #region Установки клиента

        /// <summary>
        /// Полный список поддерживаемых разрешений
        /// </summary>
        public ObservableCollection<Resolution> ClientSettingResolutionList {
            get => _clientSettingResolutionList;
            set => SetProperty(ref _clientSettingResolutionList, value);
        }
        private ObservableCollection<Resolution> _clientSettingResolutionList = new ObservableCollection<Resolution>();

        /// <summary>
        /// Название видеокарты установленной в системе
        /// </summary>
        public string NameVideocard {
            get => _nameVideocard;
            set => SetProperty(ref _nameVideocard, value);
        }
        private string _nameVideocard = "";

        /// <summary>
        /// Видеокарта, показанная в настройках клиента
        /// </summary>
        private Videocard _videocard;

        /// <summary>
        /// Разрешение из R2.cfg
        /// </summary>
        public Resolution ClientSettingResolution {
            get => _clientSettingResolution;
            set => SetProperty(ref _clientSettingResolution, value);
        }
        /// <summary>
        /// Stays null until OpenClientSettings finds a system resolution matching the stored size.
        /// </summary>
        private Resolution _clientSettingResolution = null;

        /// <summary>
        /// Оконный режим из R2.cfg
        /// </summary>
        public bool ClientSettingWindowMode {
            get => _clientSettingWindowMode;
            set => SetProperty(ref _clientSettingWindowMode, value);
        }
        /// <summary>
        /// Starts in window mode until OpenClientSettings reads the stored value.
        /// </summary>
        private bool _clientSettingWindowMode = true;

        #endregion

        #region Элементы интерфейса

        /// <summary>
        /// Определяет отображать меню под аккаунтом или нет
        /// </summary>
        public Visibility VisibilityAccountMenu {
            get => _VisibilityAccountMenu;
            set => SetProperty(ref _VisibilityAccountMenu, value);
        }
        private Visibility _VisibilityAccountMenu = Visibility.Hidden;

        /// <summary> Кнопка настроек
        /// Определяет отображать меню под кнопкой настроек или нет
        /// </summary>
        public Visibility VisibilityOptions {
            get => _visibilityOptions;
            set => SetProperty(ref _visibilityOptions, value);
        }
        private Visibility _visibilityOptions = Visibility.Hidden;

        /// <summary>
        /// Кнопка основного окна дебаг консоли
        /// </summary>
        public Visibility VisibilityDebugModeButton {
            get => _visibilityDebugModeButton;
            set => SetProperty(ref _visibilityDebugModeButton, value);

        }
        private Visibility _visibilityDebugModeButton = Visibility.Hidden;

        /// <summary>
        /// Ник активного пользователя
        /// </summary>
        public string ActiveNickname {
            get => _activeNickname;
            set => SetProperty(ref _activeNickname, value);
        }
        private string _activeNickname = null;

        #region Кнопка

        /// <summary>
        /// Флаг, в зависимости от которого, определяется значение и заголовок кнопки Играть/Старт
        /// </summary>
        public string PTSClientFlag {
            get => _PTSClientFlag;
            set => SetProperty(ref _PTSClientFlag, value);
        }
        string _PTSClientFlag = "";

        /// <summary>
        /// Текст кнопки Играть/Старт
        /// </summary>
        public string ButtonPlaygameTitle {
            get => _buttonPlaygameTitle;
            set => SetProperty(ref _buttonPlaygameTitle, value);
        }
        private string _buttonPlaygameTitle = null;

        /// <summary>
        /// Доступность для нажатия кнопки Играть/Старт
        /// </summary>
        public bool ButtonPlaygameEnabled {
            get => _buttonPlaygameEnabled;
            set {
                // Assigning true gives LBeginGame, and assigning false gives LStartLoading.
                // The title is reassigned on every set, even when the value does not change.
                ButtonPlaygameTitle = value ? App.GetLangString("LBeginGame") : App.GetLangString("LStartLoading");
                // The title is changed before the flag itself.
                SetProperty(ref _buttonPlaygameEnabled, value);
            } 
        }
        private bool _buttonPlaygameEnabled = true;

        #endregion

        #region Логгер

        /// <summary>
        /// Filled by ShowDebugWindow with one entry per video card name, and emptied by
        /// DeviceAllDelete.
        /// </summary>
        public ObservableCollection<Devices> DeviceList {
            get => _deviceList;
            set => SetProperty(ref _deviceList, value);
        }
        private ObservableCollection<Devices> _deviceList;

        /// <summary>
        /// Определяет производится сбор устройств или нет
        /// </summary>
        private bool _inBuilding;

        /// <summary>
        /// Сообщения загрузчика (лога)
        /// </summary>
        public string LoggerMessage {
            get => _loggerMessage;
            set => SetProperty(ref _loggerMessage, value);
        }
        private string _loggerMessage = null;

        /// <summary>
        /// Имя загружаемого файла для отображения в логгере
        /// </summary>
        public string ActualFileDownload {
            get => _actualFileLoad;
            set => SetProperty(ref _actualFileLoad, value);
        }
        private string _actualFileLoad = null;

        #endregion

        #region Прогрессбар

        /// <summary>
        /// Сообщения для загрузчика
        /// </summary>
        public string LauncherStatusMessage {
            get => _launcherStatusMessage;
            set => SetProperty(ref _launcherStatusMessage, value);
        }
        private string _launcherStatusMessage = "";

        /// <summary> ProgressBar.Скорость загрузки.
        /// Определяет скорость загрузки
        /// </summary>
        public string DownloadSpeed {
            get => _DownloadSpeed;
            set {
                SetProperty(ref _DownloadSpeed, value);
            }
        }
        private string _DownloadSpeed = "";

        /// <summary> ProgressBar.Выполненная работа.
        /// Загружено
        /// </summary>
        public long ProgressBarDownloadValue {
            get => _progressBarDownloadValue;
            set {
                SetProperty(ref _progressBarDownloadValue, value);
                // GlobalProgressProcent has no field of its own, so a change is raised here
                // whenever the downloaded amount changes.
                RaisePropertyChanged(() => GlobalProgressProcent);
            }
        }
        private long _progressBarDownloadValue = 0L;

        /// <summary> ProgressBar.Всего к загрузке.
        /// Определяет, сколько в процентах загружено
        /// </summary>
        public string GlobalProgressProcent {
            // Zero total gives an empty string instead of dividing by zero; 512 of 2048 bytes
            // gives "25%", and 1 of 3 gives "33.3%" since the format keeps at most one decimal.
            get => TotalCountBytes == 0 ? "" : (Convert.ToDouble(ProgressBarDownloadValue) * 100 / Convert.ToDouble(TotalCountBytes)).ToString("0.#") + "%";
        }

        /// <summary>
        /// Определяет видимость окна с ошибкой
        /// </summary>
        public Visibility ErrorLayoutVisibility {
            get => _errorLayoutVisibility;
            set => SetProperty(ref _errorLayoutVisibility, value);
        }
        private Visibility _errorLayoutVisibility = Visibility.Hidden;

        /// <summary> ProgressBar.Всего к загрузке.
        /// Всего к загрузке.
        /// </summary>
        public long TotalCountBytes {
            get => _totalCountBytes;
            // This setter does not refresh GlobalProgressProcent, so the total should be set
            // before the downloaded value, as OnActionState does.
            set => SetProperty(ref _totalCountBytes, value);
        }
        private long _totalCountBytes = 0L;

        /// <summary>
        /// Сообщения об ошибках в процессе работы загрузчика
        /// </summary>
        public string ErrorMessage {
            get => _errorMessage;
            set {
                SetProperty(ref _errorMessage, value);
                // A non-empty message shows the error layer and an empty one hides it; assigning
                // null throws on Length, so callers clear it with "".
                if (value.Length > 0) {
                    ErrorLayoutVisibility = Visibility.Visible;
                } else {
                    ErrorLayoutVisibility = Visibility.Hidden;
                }
            }
        }
        private string _errorMessage = "";

        #region Проверка файлов клиента

        /// <summary>
        /// Определяет видимость слоя с кнопкой Начать
        /// </summary>
        public Visibility LayoutStartClient {
            get => _layoutStartClient;
            set {
                SetProperty(ref _layoutStartClient, value);
                // Only Hidden shows the update-process layer; Visible or Collapsed hides it, so
                // the start and update layers stay opposite.
                LayoutProccessUpdateClient = value == Visibility.Hidden ? Visibility.Visible : Visibility.Hidden;
            }
        }
        private Visibility _layoutStartClient = Visibility.Hidden;

        /// <summary>
        /// Видимость слоя с прогрессбаром
        /// </summary>
        public Visibility LayoutProgressBar {
            get => _layoutProgressBar;
            set {
                SetProperty(ref _layoutProgressBar, value);
                // The replay layer is shown only when the progress layer is Hidden, giving the
                // user a retry once a check fails.
                LayoutReplay = value == Visibility.Hidden ? Visibility.Visible : Visibility.Hidden;
            }
        }
        private Visibility _layoutProgressBar = Visibility.Visible;

        /// <summary>
        /// Определяет видимость слоя с кнопкой повторной проверки
        /// </summary>
        public Visibility LayoutReplay {
            get => _layoutReplay;
            set {
                SetProperty(ref _layoutReplay, value);
            }
        }
        private Visibility _layoutReplay = Visibility.Hidden;

        /// <summary>
        /// Определяет видимость бара загрузки
        /// </summary>
        public Visibility LayoutProccessUpdateClient {
            get => _layoutProccessUpdateClient;
            set {
                SetProperty(ref _layoutProccessUpdateClient, value);
            }
        }
        private Visibility _layoutProccessUpdateClient = Visibility.Visible;
#endregion
#endregion

        #region Основные кнопки
        /// <summary>
        /// Название кнопки PTS / Full
        /// </summary>
        public string TitleChangeClientType {
            get => _titleChangeClientType;
            set => SetProperty(ref _titleChangeClientType, value);
        }
        /// <summary>
        /// Starts with the "main" title, matching the toggle in ChangeClientType.
        /// </summary>
        private string _titleChangeClientType = App.GetLangString("LChangeClientTypeSet");

        /// <summary>
        /// Определяет доступность кнопки Play / PTS
        /// </summary>
        public bool TitleChangeClientTypeEnabled {
            get => _titleChangeClientTypeEnabled;
            set => SetProperty(ref _titleChangeClientTypeEnabled, value);
        }
        private bool _titleChangeClientTypeEnabled = true;

        /// <summary>
        /// Определяет доступность кнопки KitContents
        /// </summary>
        public bool TitleClientKitContentsEnabled {
            get => _titleClientKitContentsEnabled;
            set => SetProperty(ref _titleClientKitContentsEnabled, value);
        }
        private bool _titleClientKitContentsEnabled = true;

        public bool InBuilding {
            get => _inBuilding;
            set => SetProperty(ref _inBuilding, value);
        }

        #endregion

        #region Новостной блок

        /// <summary> Основной блок. 
        /// ZIndex - закрывает остальные блоки при нажатии. Нужно для управления нижним блоком
        /// </summary>
        public int NewsBlockZIndex {
            get => _NewsBlockZIndex;
            set => SetProperty(ref _NewsBlockZIndex, value);
        }
        private int _NewsBlockZIndex = 30;

        /// <summary>
        /// Доступность кнопки Старт
        /// </summary>
        public bool ButtonStartEnable {
            get => _ButtonStartEnable;
            set {
                // The title is set to LBeginGame whatever value is assigned, unlike
                // ButtonPlaygameEnabled, which picks the title from the value.
                ButtonPlaygameTitle = App.GetLangString("LBeginGame");
                SetProperty(ref _ButtonStartEnable, value);
            }
        }
        private bool _ButtonStartEnable = false;

        public ObservableCollection<NewsList> NewsBlockTop {
            get => _newsBlockTop;
            set => SetProperty(ref _newsBlockTop, value);
        }
        ObservableCollection<NewsList> _newsBlockTop = new ObservableCollection<NewsList>();

        public ObservableCollection<NewsList> NewsBlockBottom {
            get => _newsBlockBottom;
            set => SetProperty(ref _newsBlockBottom, value);
        }
        ObservableCollection<NewsList> _newsBlockBottom = new ObservableCollection<NewsList>();

        /// <summary>
        /// Версия лаунчера
        /// </summary>
        public string LauncherVersion {
            get => _launcherVersion;
            set => SetProperty(ref _launcherVersion, value);
        }
        string _launcherVersion = "";

        #region Закрывающие элементы интерфейса

        /// <summary>
        /// Определяет отображать окно или нет
        /// </summary>
        public Visibility MainWindowVisible {
            get => _MainWindowVisible;
            set => SetProperty(ref _MainWindowVisible, value);
        }
        Visibility _MainWindowVisible = Visibility.Visible;

        #endregion
        #endregion

        #region Новости
        /// <summary>
        /// Элемент Одна новость
        /// </summary>
        public string NewsOneTitle {
            get => _newsOneTitle;
            set => SetProperty(ref _newsOneTitle, value);
        }
        private string _newsOneTitle = null;

        public string NewsOneDescription {
            get => _newsOneDescription;
            set => SetProperty(ref _newsOneDescription, value);
        }
        private string _newsOneDescription = null;

        public string NewsOneLink {
            get => _newsOneLink;
            set => SetProperty(ref _newsOneLink, value);
        }
        private string _newsOneLink = null;

        public string NewsOneImage {
            get => _newsOneImage;
            set => SetProperty(ref _newsOneImage, value);
        }
        private string _newsOneImage = null;

        public string NewsOneDate {
            get => _newsOneDate;
            set => SetProperty(ref _newsOneDate, value);
        }
        private string _newsOneDate = null;

        public int NewsOneHeight {
            get => _newsOneHeight;
            set => SetProperty(ref _newsOneHeight, value);
        }
        private int _newsOneHeight = 35;

        /// <summary>
        /// Элемент Две новость
        /// </summary>
        public string NewsTwoTitle {
            get => _newsTwoTitle;
            set => SetProperty(ref _newsTwoTitle, value);
        }
        private string _newsTwoTitle = null;

        public string NewsTwoDescription {
            get => _newsTwoDescription;
            set => SetProperty(ref _newsTwoDescription, value);
        }
        private string _newsTwoDescription = null;

        public string NewsTwoLink {
            get => _newsTwoLink;
            set => SetProperty(ref _newsTwoLink, value);
        }
        private string _newsTwoLink = null;

        public string NewsTwoImage {
            get => _newsTwoImage;
            set => SetProperty(ref _newsTwoImage, value);
        }
        private string _newsTwoImage = null;

        public string NewsTwoDate {
            get => _newsTwoDate;
            set => SetProperty(ref _newsTwoDate, value);
        }
        private string _newsTwoDate = null;

        public int NewsTwoHeight {
            get => _newsTwoHeight;
            set => SetProperty(ref _newsTwoHeight, value);
        }
        private int _newsTwoHeight = 35;

        /// <summary>
        /// Элемент Три новость
        /// </summary>
        public string NewsThreeTitle {
            get => _newsThreeTitle;
            set => SetProperty(ref _newsThreeTitle, value);
        }
        private string _newsThreeTitle = null;

        public string NewsThreeDescription {
            get => _newsThreeDescription;
            set => SetProperty(ref _newsThreeDescription, value);
        }
        private string _newsThreeDescription = null;

        public string NewsThreeLink {
            get => _newsThreeLink;
            set => SetProperty(ref _newsThreeLink, value);
        }
        private string _newsThreeLink = null;

        public string NewsThreeImage {
            get => _newsThreeImage;
            set => SetProperty(ref _newsThreeImage, value);
        }
        private string _newsThreeImage = null;

        public string NewsThreeDate {
            get => _newsThreeDate;
            set => SetProperty(ref _newsThreeDate, value);
        }
        private string _newsThreeDate = null;

        public int NewsThreeHeight {
            get => _newsThreeHeight;
            set => SetProperty(ref _newsThreeHeight, value);
        }
        private int _newsThreeHeight = 31;

        /// <summary>
        /// Новость Четыре
        /// </summary>
        public string NewsFourTitle {
            get => _newsFourTitle;
            set => SetProperty(ref _newsFourTitle, value);
        }
        private string _newsFourTitle = null;

        public string NewsFourDescription {
            get => _newsFourDescription;
            set => SetProperty(ref _newsFourDescription, value);
        }
        private string _newsFourDescription = null;

        public string NewsFourLink {
            get => _newsFourLink;
            set => SetProperty(ref _newsFourLink, value);
        }
        private string _newsFourLink = null;

        public string NewsFourImage {
            get => _newsFourImage;
            set => SetProperty(ref _newsFourImage, value);
        }
        private string _newsFourImage = null;

        public string NewsFourDate {
            get => _newsFourDate;
            set => SetProperty(ref _newsFourDate, value);
        }
        private string _newsFourDate = null;

        public int NewsFourHeight {
            get => _newsFourHeight;
            set => SetProperty(ref _newsFourHeight, value);
        }
        private int _newsFourHeight = 31;

        /// <summary>
        /// Новость Пять
        /// </summary>
        public string NewsFiveTitle {
            get => _newsFiveTitle;
            set => SetProperty(ref _newsFiveTitle, value);
        }
        private string _newsFiveTitle = null;

        public string NewsFiveDescription {
            get => _newsFiveDescription;
            set => SetProperty(ref _newsFiveDescription, value);
        }
        private string _newsFiveDescription = null;

        public string NewsFiveLink {
            get => _newsFiveLink;
            set => SetProperty(ref _newsFiveLink, value);
        }
        private string _newsFiveLink = null;

        public string NewsFiveImage {
            get => _newsFiveImage;
            set => SetProperty(ref _newsFiveImage, value);
        }
        private string _newsFiveImage = null;

        public string NewsFiveDate {
            get => _newsFiveDate;
            set => SetProperty(ref _newsFiveDate, value);
        }
        private string _newsFiveDate = null;

        public int NewsFiveHeight {
            get => _newsFiveHeight;
            set => SetProperty(ref _newsFiveHeight, value);
        }
        private int _newsFiveHeight = 31;
        #endregion

        #region Настройки - Прокси сервер.

        /// <summary>
        /// Инициализация
        /// </summary>
        public ObservableCollection<Proxy> ClientProxies {
            get => _clientProxies;
            set => SetProperty(ref _clientProxies, value);
        }
        ObservableCollection<Proxy> _clientProxies = null;

        /// <summary>
        /// Обновление лаунчера
        /// </summary>
        public ObservableCollection<Proxy> FileProxies {
            get => _fileProxies;
            set => SetProperty(ref _fileProxies, value);
        }
        ObservableCollection<Proxy> _fileProxies = null;

        /// <summary>
        /// Выбранный прокси-сервер для инициализации клиента
        /// </summary>
        public Proxy SelectedClientProxy {
            get => _selectedClientProxy;
            set => SetProperty(ref _selectedClientProxy, value);
        }
        private Proxy _selectedClientProxy = null;

        /// <summary>
        /// Выбранный прокси-сервер для обновления лангчера
        /// </summary>
        public Proxy SelectedFileProxy {
            get => _selectedFileProxy;
            set => SetProperty(ref _selectedFileProxy, value);
        }
        private Proxy _selectedFileProxy = null;
        #endregion
        
        #region Музыка и Интерфейс

        /// <summary>
        /// Управляющее свойство для представления текущего состояния музыки на клиенте
        /// </summary>
        public ObservableCollection<Set> SetSoundList {
            get => _setSoundList;
            set => SetProperty(ref _setSoundList, value);
        }
        ObservableCollection<Set> _setSoundList = null;

        /// <summary>
        /// Управляющее свойство для представления текущего состояния интерфейса на клиенте
        /// </summary>
        public ObservableCollection<Set> SetUIList {
            get => _setUIList;
            set => SetProperty(ref _setUIList, value);
        }
        ObservableCollection<Set> _setUIList = null;

        /// <summary>
        /// Управляющее свойство для определения какой интерфейс выбран
        /// </summary>
        public Set SelectedUI {
            get => _selectedUI;
            set => SetProperty(ref _selectedUI, value);
        }
        private Set _selectedUI = null;

        /// <summary>
        /// Управляющее свойство для определения какую музыку выбрал пользователь для запуска на клиенте игры
        /// </summary>
        public Set SelectedSound {
            get => _selectedSound;
            set => SetProperty(ref _selectedSound, value);
        }
        private Set _selectedSound = null;
        #endregion
        #endregion
        #endregion
        #region Команды

        /// <summary>
        /// Команда для скрытия основного окна
        /// </summary>
        public ICommand LauncherHideApplication { get; set; } = null;

        /// <summary>
        /// Команда для выхода 
        /// </summary>
        public ICommand LauncherCloseApplication { get; set; } = null;

        #region Проверка клиента

        /// <summary>
        /// Команда для принудительной проверки файлов
        /// </summary>
        public ICommand FullResyncClient { get; set; } = null;

        /// <summary>
        /// Команда для быстрой проверки файлов
        /// </summary>
        public ICommand FastResyncClient { get; set; } = null;

        /// <summary>
        /// Команда для копирования PTS клиента в основной
        /// </summary>
        public ICommand CopyClient { get; set; } = null;
        #endregion

        /// <summary>
        /// Переход по ссылке
        /// </summary>
        public ICommand NavigationLink { get; set; } = null;

        #region Интерфейсные страницы

        /// <summary>
        /// Команда для открытия окна настройки
        /// </summary>
        public ICommand OpenSettingClientWindow { get; set; } = null;

        /// <summary>
        /// Команда для запуска клиента в PTS или Full версию
        /// </summary>
        public ICommand ChangeClientType { get; set; } = null;

        /// <summary>
        /// Команда для навигации по меню над аккаунтом
        /// </summary>
        public ICommand HoverEnterGridAccountMenuModalWindow { get; set; } = null;

        /// <summary>
        /// Команда для выхода с меню над аккаунтом
        /// </summary>
        public ICommand HoverLeaveGridAccountMenuModalWindow { get; set; } = null;

        /// <summary>
        /// Команда для навигации по меню под кнопкой настроек
        /// </summary>
        public ICommand HoverEnterOptionsModalWindow { get; set; } = null;

        /// <summary>
        /// Команда для выхода с меню ниже выбора кнопки настроек
        /// </summary>
        public ICommand HoverLeaveOptionsModalWindow { get; set; } = null;

        /// <summary>
        /// При наведении курсора перейти к блоку с меню для всех остальных новостей
        /// </summary>
        public ICommand MoreShowNewsEnter { get; set; } = null;

        /// <summary>
        /// При уводе курсора в сторону - спрятать блок с меню
        /// </summary>
        public ICommand MoreShowNewsLeave { get; set; } = null;

        /// <summary>
        /// Открытие новости в браузере
        /// </summary>
        public ICommand NewsOpenInBrowser { get; set; } = null;

        /// <summary>
        /// Переход по ссылкам звонарни
        /// </summary>
        public ICommand SocialLink { get; set; } = null;
        #endregion

        /// <summary>
        /// Повторная проверка файлов
        /// </summary>
        public ICommand ReplayCheckingClient { get; set; } = null;

        /// <summary>
        /// Показать окно логгера
        /// </summary>
        public ICommand ShowDebugWindow { get; set; } = null;

        /// <summary>
        /// Смена аккаунта
        /// </summary>
        public ICommand ChangeAccount { get; set; } = null;

        /// <summary>
        /// Открытие интерфейса настроек
        /// </summary>
        public ICommand OpenClientSettings { get; set; } = null;

        /// <summary>
        /// Открытие интерфейса KitContents
        /// </summary>
        public ICommand OpenClientKitContents { get; set; } = null;

        /// <summary>
        /// Отмена сохранения
        /// </summary>
        public ICommand ButtonCancel { get; set; } = null;

        /// <summary>
        /// Сохранить настройки
        /// </summary>
        public ICommand ClientSettingsApply { get; set; } = null;

        /// <summary>
        /// Устанавливает выбранное состояние в KitContents
        /// </summary>
        public ICommand ClientKitContentsButtonSet { get; set; } = null;

        /// <summary>
        /// Устанавливает выбранный прокси-сервер
        /// </summary>
        public ICommand ConnectionsButtonSet { get; set; } = null;

        /// <summary>
        /// Очищает список устройств в логгере
        /// </summary>
        public ICommand DeviceAllDelete { get; set; } = null;
        #endregion

        #region Главная функция

        #region Методы лаунчера
        public void OnNavigatingTo(object arg) {
        }

        public void OnNavigatingFrom() {
        }

        /// <summary>
        /// Checks the active account with the API: its login becomes ActiveNickname, a failure
        /// shows as ErrorMessage.
        /// </summary>
        public void CheckActiveAccount() {
            // Nothing is checked when the registry holds no active account, and the nickname and
            // error stay as they were.
            AccountList account = LauncherManager.AccountManager.GetRegistryActiveAccount();
            if (account == null)
                return;
            // SaveToken is set on the event object handed to FetchVerifyToken along with the
            // account.
            var events = new ASyncEvents { SaveToken = true };
            events.EventStatus += (sender, e) => {
                // Success puts the returned message in as the nickname and clears any earlier
                // error, which hides the error layer.
                if (e.Value.Result) {
                    ActiveNickname = e.Value.Message;
                    ErrorMessage = "";
                } else {
                    // A failure leaves the current nickname unchanged and shows the message in the
                    // error layer.
                    ErrorMessage = e.Value.Message;
                }
            };
            LauncherManager.AccountManager.FetchVerifyToken(account, events);
        }

        /// <summary>
        /// Runs a check of the client files on a worker thread, showing its progress layer; when it
        /// ends without failing, the start layer is shown and R2.cfg is checked (a video card this
        /// machine lacks opens the client settings), otherwise the replay layer.
        /// </summary>
        private void RunCheck(Action<FileLocal> check) {
            // A fresh FileLocal is created and subscribed for each run, so events from one check
            // are tied to that run's object.
            var file = new FileLocal();
            file.Communication += OnCommunication;
            file.ActionState += OnActionState;
            // Clearing the error hides the error layer, and disabling the play button switches its
            // title to LStartLoading.
            ErrorMessage = "";
            ButtonPlaygameEnabled = false;
            // Hiding the start layer shows the update-process layer, and showing the progress
            // layer hides the replay layer.
            LayoutStartClient = Visibility.Hidden;
            LayoutProgressBar = Visibility.Visible;
            // The check runs on the thread pool; the continuation is scheduled on the
            // synchronization context of the caller, the UI thread when a command runs it.
            Task.Run(() => check(file)).ContinueWith(task => {
                // Task.Exception is an AggregateException, so the message shown is the inner
                // exception's, and hiding the progress layer reveals the replay layer.
                if (task.Exception != null) {
                    ErrorMessage = task.Exception.InnerException.Message;
                    LayoutProgressBar = Visibility.Hidden;
                } else if (LayoutProgressBar == Visibility.Visible) {
                    LayoutStartClient = Visibility.Visible;
                }
                // The play button is re-enabled after success and failure alike, which restores
                // its LBeginGame title.
                ButtonPlaygameEnabled = true;
                // Settings are validated only after a successful check; invalid ones open the
                // client settings page through its command.
                if (LayoutStartClient == Visibility.Visible && !ClientSettings.IsValidSettings())
                    OpenClientSettings.Execute(null);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// FileLocal clears its message right after raising the event, so the texts are copied
        /// before they are shown on the window's dispatcher.
        /// </summary>
        private void OnCommunication(object sender, EventArgs<Communication> e) {
            // Copying the fields into locals means the queued UI work sees the message as it was
            // when the event was raised.
            string system = e.Value.System, text = e.Value.Public, action = e.Value.Action;
            MainWindow.Dispatcher.BeginInvoke(new Action(() => {
                // Only non-empty system text is added to the log, each entry on its own line; the
                // null initial log concatenates as an empty string.
                if (!string.IsNullOrEmpty(system))
                    LoggerMessage += system + Environment.NewLine;
                // The action names a progress or state update; anything unrecognised falls through
                // to the status message.
                switch (action) {
                    case "file":
                        ActualFileDownload = text;
                        break;
                    case "updateTotalProgressBarWithoutDb":
                        // The text must hold a number, for example "1048576" for a 1 MiB total;
                        // non-numeric text makes Convert throw.
                        TotalCountBytes = Convert.ToInt64(text);
                        break;
                    case "updateProgressBarWithoutDb":
                        // Setting the downloaded amount also refreshes the percentage against the
                        // current total.
                        ProgressBarDownloadValue = Convert.ToInt64(text);
                        break;
                    case "transferFailed":
                        ErrorMessage = text;
                        // Hiding the progress layer shows the replay layer and also stops RunCheck
                        // from showing the start layer afterwards.
                        LayoutProgressBar = Visibility.Hidden;
                        break;
                    case "transferSuccess":
                    case "installSuccess":
                        // Completion fills the bar: with a total of 2048 the value becomes 2048
                        // and the percentage "100%".
                        ProgressBarDownloadValue = TotalCountBytes;
                        break;
                    default:
                        // Empty text keeps the previous status instead of blanking it.
                        if (!string.IsNullOrEmpty(text))
                            LauncherStatusMessage = text;
                        break;
                }
            }));
        }

        private void OnActionState(object sender, EventArgs<ActionState> e) {
            // Values are copied out of the event before being queued to the dispatcher.
            long value = e.Value.Value, maxValue = e.Value.MaxValue;
            MainWindow.Dispatcher.BeginInvoke(new Action(() => {
                // The total is assigned first so that the percentage raised by the value setter
                // uses the new total.
                TotalCountBytes = maxValue;
                ProgressBarDownloadValue = value;
            }));
        }

        /// <summary>
        /// The screen resolutions that the video controllers support.
        /// </summary>
        private static ObservableCollection<Resolution> GetResolutions() {
            // Resolutions come from WMI, so the list depends on the video drivers of the machine
            // running the launcher.
            var resolutions = new ObservableCollection<Resolution>();
            // CIM_VideoControllerResolution lists one row per mode, including refresh rate and
            // colour depth, so the same size can appear several times.
            using (var searcher = new ManagementObjectSearcher("SELECT HorizontalResolution, VerticalResolution FROM CIM_VideoControllerResolution")) {
                foreach (ManagementObject obj in searcher.Get()) {
                    int width = Convert.ToInt32(obj["HorizontalResolution"]), height = Convert.ToInt32(obj["VerticalResolution"]);
                    // Duplicates are dropped by width and height: 1920x1080 at 60 Hz and at 75 Hz
                    // become one entry, kept in WMI's order.
                    if (!resolutions.Any(r => r.Width == width && r.Height == height))
                        resolutions.Add(new Resolution { Width = width, Height = height });
                }
            }
            // With no rows the list is empty, and OpenClientSettings then leaves the selected
            // resolution null.
            return resolutions;
        }
        #endregion
        #endregion
    }
}
