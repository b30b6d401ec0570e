#pragma warning disable 1591
// The app's resource ids, as Xamarin generates and commits them from Resources/; kept in step with the files.

[assembly: global::Android.Runtime.ResourceDesignerAttribute("ElriRix.Resource", IsApplication = true)]

namespace ElriRix
{
    public partial class Resource
    {
        public partial class Array
        {
            public const int array_dot_active = 0x7f0a0000;
            public const int array_dot_inactive = 0x7f0a0001;
            public const int ModeTypeEntries = 0x7f0a0002;
            public const int ModeTypeValues = 0x7f0a0003;
            public const int AngleEntries = 0x7f0a0004;
            public const int AngleValues = 0x7f0a0005;
            public const int ThemeEntries = 0x7f0a0006;
            public const int ThemeValues = 0x7f0a0007;
        }
        public partial class Drawable
        {
            public const int Ic_Info = 0x7f020000;
            public const int Logo = 0x7f020001;
            public const int icon = 0x7f020002;
            public const int ic_paste = 0x7f020003;
        }
        public partial class Id
        {
            public const int CaptionTextView = 0x7f070000;
            public const int ColumnsEditText = 0x7f070001;
            public const int Copyright = 0x7f070002;
            public const int DeleteIcon = 0x7f070003;
            public const int HistoryDate = 0x7f070004;
            public const int HistoryMath = 0x7f070005;
            public const int HistoryResult = 0x7f070006;
            public const int MainMainLayout = 0x7f070007;
            public const int MainMatrList = 0x7f070008;
            public const int MatDim = 0x7f070009;
            public const int MatrixName = 0x7f07000a;
            public const int NoButtonDialog = 0x7f07000b;
            public const int NumbersTextView = 0x7f07000c;
            public const int RelLayout = 0x7f07000d;
            public const int RowsEditText = 0x7f07000e;
            public const int RowsTextView = 0x7f07000f;
            public const int TextBlockX = 0x7f070010;
            public const int VarName = 0x7f070011;
            public const int VarValue = 0x7f070012;
            public const int YesButtonDialog = 0x7f070013;
            public const int action_First = 0x7f070014;
            public const int action_Second = 0x7f070015;
            public const int btnFeedback = 0x7f070016;
            public const int btn_next = 0x7f070017;
            public const int btn_skip = 0x7f070018;
            public const int button1 = 0x7f070019;
            public const int buttonOperation = 0x7f07001a;
            public const int buttonSend = 0x7f07001b;
            public const int differ = 0x7f07001c;
            public const int keyBoard = 0x7f07001d;
            public const int layoutDots = 0x7f07001e;
            public const int scrollViewerFormulaInput = 0x7f07001f;
            public const int textView0 = 0x7f070020;
            public const int textView1 = 0x7f070021;
            public const int textView2 = 0x7f070022;
            public const int textView3 = 0x7f070023;
            public const int textView4 = 0x7f070024;
            public const int toolbar = 0x7f070025;
            public const int top_layout = 0x7f070026;
            public const int view_pager = 0x7f070027;
        }
        public partial class Layout
        {
            public const int About = 0x7f030000;
            public const int ListControl = 0x7f030001;
            public const int ListItemHistory = 0x7f030002;
            public const int Main = 0x7f030003;
            public const int MatrixDialog = 0x7f030004;
            public const int Matrix_Edit = 0x7f030005;
            public const int about = 0x7f030006;
            public const int about_dialog = 0x7f030007;
            public const int activity_intro = 0x7f030008;
            public const int intro_slide1 = 0x7f030009;
            public const int intro_slide2 = 0x7f03000a;
            public const int intro_slide3 = 0x7f03000b;
            public const int intro_slide4 = 0x7f03000c;
            public const int mat_list_cell = 0x7f03000d;
            public const int variables_list = 0x7f03000e;
        }
        public partial class Menu
        {
            public const int lists_menu = 0x7f0b0000;
            public const int matrix_menu = 0x7f0b0001;
            public const int menu_main = 0x7f0b0002;
            public const int popup_menu = 0x7f0b0003;
        }
        public partial class String
        {
            public const int app_name = 0x7f050000;
            public const int AboutDialogText = 0x7f050001;
            public const int SGSabout = 0x7f050002;
            public const int textBlockCopyright = 0x7f050003;
            public const int AboutString = 0x7f050004;
            public const int ActionAbout = 0x7f050005;
            public const int titleInfo = 0x7f050006;
            public const int titleGetInTouch = 0x7f050007;
            public const int Feedback = 0x7f050008;
            public const int feedback = 0x7f050009;
            public const int HistoryTitle = 0x7f05000a;
            public const int SettingsString = 0x7f05000b;
            public const int labelSettings = 0x7f05000c;
            public const int VariablesString = 0x7f05000d;
            public const int vars = 0x7f05000e;
            public const int ListsString = 0x7f05000f;
            public const int ListPage = 0x7f050010;
            public const int MatricesString = 0x7f050011;
            public const int textBlockMtrx = 0x7f050012;
            public const int labelAns = 0x7f050013;
            public const int PasteString = 0x7f050014;
            public const int SortString = 0x7f050015;
            public const int SortAscendingString = 0x7f050016;
            public const int SortDescendingString = 0x7f050017;
            public const int InsertItemString = 0x7f050018;
            public const int DeleteItemString = 0x7f050019;
            public const int ClearListString = 0x7f05001a;
            public const int CleanString = 0x7f05001b;
            public const int MSG_COPY = 0x7f05001c;
            public const int MSG_SMS = 0x7f05001d;
            public const int OK = 0x7f05001e;
            public const int Ok = 0x7f05001f;
            public const int CancelText = 0x7f050020;
            public const int next = 0x7f050021;
            public const int start = 0x7f050022;
            public const int skip = 0x7f050023;
            public const int slide1_text = 0x7f050024;
            public const int slide2_text = 0x7f050025;
            public const int slide3_text = 0x7f050026;
            public const int slide4_text = 0x7f050027;
            public const int FORMAT_Text = 0x7f050028;
            public const int MODE_Text = 0x7f050029;
            public const int NORM = 0x7f05002a;
            public const int BIN = 0x7f05002b;
            public const int OCT = 0x7f05002c;
            public const int DEC = 0x7f05002d;
            public const int HEX = 0x7f05002e;
            public const int RAD = 0x7f05002f;
            public const int DEG = 0x7f050030;
            public const int GRAD = 0x7f050031;
            public const int Empty = 0x7f050032;
            public const int RowsText = 0x7f050033;
            public const int MatErrorCaption = 0x7f050034;
            public const int MatErrorNumbers = 0x7f050035;
            public const int ansNotCreated = 0x7f050036;
            public const int currElementAns = 0x7f050037;
            public const int Error = 0x7f050038;
            public const int error = 0x7f050039;
            public const int math_error = 0x7f05003a;
            public const int cant_find = 0x7f05003b;
            public const int whole_num = 0x7f05003c;
            public const int nof = 0x7f05003d;
            public const int not_entered_calc = 0x7f05003e;
            public const int curr_empty_matr = 0x7f05003f;
            public const int NumLenghtTitle = 0x7f050040;
            public const int ModeTypeTitle = 0x7f050041;
            public const int AngleTitle = 0x7f050042;
            public const int ThemeTitle = 0x7f050043;
            public const int ColorTitle = 0x7f050044;
            public const int TextSizeTitle = 0x7f050045;
            public const int eng_syntax = 0x7f050046;
            public const int eng_unknown = 0x7f050047;
            public const int eng_args = 0x7f050048;
            public const int eng_arg = 0x7f050049;
            public const int eng_div_zero = 0x7f05004a;
            public const int eng_undefined = 0x7f05004b;
            public const int eng_overflow = 0x7f05004c;
            public const int eng_real = 0x7f05004d;
            public const int eng_need_nat = 0x7f05004e;
            public const int eng_need_int = 0x7f05004f;
            public const int eng_need_matrix = 0x7f050050;
            public const int eng_need_list = 0x7f050051;
            public const int eng_operand = 0x7f050052;
            public const int eng_size = 0x7f050053;
            public const int eng_square = 0x7f050054;
            public const int eng_singular = 0x7f050055;
            public const int eng_empty = 0x7f050056;
            public const int eng_few = 0x7f050057;
            public const int eng_data = 0x7f050058;
            public const int eng_no_conv = 0x7f050059;
            public const int eng_too_big = 0x7f05005a;
            public const int eng_too_long = 0x7f05005b;
        }
        public partial class Xml
        {
            public const int preferences = 0x7f0c0000;
        }
    }
}
