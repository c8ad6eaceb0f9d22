#pragma warning disable 1591

namespace FenvoVex.Droid {
	public partial class Resource {

		public partial class Styleable {

			/// <summary>
			/// The runtime calls this once, before the first access to any Styleable member, and
			/// after every static field initializer below has run, wherever it appears in the text.
			/// </summary>
			static Styleable() {
				// Reading a single array, for example Styleable.ActionBar, runs this update first;
				// later reads do not repeat it.
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			/// <summary>
			/// A private constructor means no instances can be made; everything here is reached
			/// statically.
			/// </summary>
			private Styleable() {
			}

			/// <summary>
			/// 29 IDs. The 27 consecutive values from 2130772012 to 2130772038 fill indices 1 to
			/// 27, and 2130772113 sits alone at index 28. The order stays ascending, which the
			/// lookup depends on.
			/// </summary>
			public static int[] ActionBar = new int[] {2130772010,
						   2130772012,
						   2130772013,
						   2130772014,
						   2130772015,
						   2130772016,
						   2130772017,
						   2130772018,
						   2130772019,
						   2130772020,
						   2130772021,
						   2130772022,
						   2130772023,
						   2130772024,
						   2130772025,
						   2130772026,
						   2130772027,
						   2130772028,
						   2130772029,
						   2130772030,
						   2130772031,
						   2130772032,
						   2130772033,
						   2130772034,
						   2130772035,
						   2130772036,
						   2130772037,
						   2130772038,
						   2130772113};

			/// <summary>
			/// A single entry, so index 0 is its only position. The same value also leads
			/// CoordinatorLayout_Layout and LinearLayoutCompat_Layout, and each of those arrays
			/// indexes it on its own.
			/// </summary>
			public static int[] ActionBarLayout = new int[] {
						   16842931};

			/// <summary>
			/// A single entry. The same value is also index 0 of CardView and MediaRouteButton.
			/// </summary>
			public static int[] ActionMenuItemView = new int[] {
						   16843071};

			/// <summary>
			/// 6 entries. The first five also appear in ActionBar but at different indices, for
			/// example 2130772016 is index 1 here and index 5 there. 2130772039 at index 5 is not
			/// in ActionBar.
			/// </summary>
			public static int[] ActionMode = new int[] {
						   2130772010,
						   2130772016,
						   2130772017,
						   2130772021,
						   2130772023,
						   2130772039};

			/// <summary>
			/// Two consecutive IDs at indices 0 and 1.
			/// </summary>
			public static int[] ActivityChooserView = new int[] {
						   2130772040,
						   2130772041};

			/// <summary>
			/// 8 entries: one small value at index 0, then the seven consecutive IDs 2130772042 to
			/// 2130772048 at indices 1 to 7.
			/// </summary>
			public static int[] AlertDialog = new int[] {
						   16842994,
						   2130772042,
						   2130772043,
						   2130772044,
						   2130772045,
						   2130772046,
						   2130772047,
						   2130772048};

			/// <summary>
			/// 6 entries, the same values in the same order as StateListDrawable, so index n names
			/// the same attribute in both arrays.
			/// </summary>
			public static int[] AnimatedStateListDrawableCompat = new int[] {
						   16843036,
						   16843156,
						   16843157,
						   16843158,
						   16843532,
						   16843533};

			/// <summary>
			/// 16843161 is index 1 here but index 0 in AnimatedStateListDrawableTransition and
			/// StateListDrawableItem, because an index depends on the array and not on the ID.
			/// </summary>
			public static int[] AnimatedStateListDrawableItem = new int[] {
						   16842960,
						   16843161};

			public static int[] AnimatedStateListDrawableTransition = new int[] {
						   16843161,
						   16843849,
						   16843850,
						   16843851};

			/// <summary>
			/// 6 entries. The three smaller values come before the three larger ones, as the
			/// ascending order requires.
			/// </summary>
			public static int[] AppBarLayout = new int[] {
						   16842964,
						   16843919,
						   16844096,
						   2130772037,
						   2130772477,
						   2130772478};

			/// <summary>
			/// Four consecutive IDs, 2130772479 to 2130772482. AppBarLayout_Layout continues the
			/// run with 2130772483 and 2130772484.
			/// </summary>
			public static int[] AppBarLayoutStates = new int[] {
						   2130772479,
						   2130772480,
						   2130772481,
						   2130772482};

			public static int[] AppBarLayout_Layout = new int[] {
						   2130772483,
						   2130772484};

			public static int[] AppCompatImageView = new int[] {
						   16843033,
						   2130772049,
						   2130772050,
						   2130772051};

			/// <summary>
			/// 4 entries: one small value, then 2130772052 to 2130772054 at indices 1 to 3.
			/// </summary>
			public static int[] AppCompatSeekBar = new int[] {
						   16843074,
						   2130772052,
						   2130772053,
						   2130772054};

			/// <summary>
			/// 7 entries, all in the smaller range found in this file.
			/// </summary>
			public static int[] AppCompatTextHelper = new int[] {
						   16842804,
						   16843117,
						   16843118,
						   16843119,
						   16843120,
						   16843666,
						   16843667};

			/// <summary>
			/// 11 entries: 16842804 at index 0, which also leads AppCompatTextHelper, Chip and
			/// ThemeEnforcement, followed by ten consecutive IDs from 2130772055 to 2130772064.
			/// </summary>
			public static int[] AppCompatTextView = new int[] {
						   16842804,
						   2130772055,
						   2130772056,
						   2130772057,
						   2130772058,
						   2130772059,
						   2130772060,
						   2130772061,
						   2130772062,
						   2130772063,
						   2130772064};

			/// <summary>
			/// 121 entries, the largest table here. After two leading values come 119 consecutive
			/// IDs from 2130772065 to 2130772183, so ID 2130772065+k sits at index 2+k. For
			/// example, 2130772113 is index 50, while it is index 28 in ActionBar.
			/// </summary>
			public static int[] AppCompatTheme = new int[] {
						   16842839,
						   16842926,
						   2130772065,
						   2130772066,
						   2130772067,
						   2130772068,
						   2130772069,
						   2130772070,
						   2130772071,
						   2130772072,
						   2130772073,
						   2130772074,
						   2130772075,
						   2130772076,
						   2130772077,
						   2130772078,
						   2130772079,
						   2130772080,
						   2130772081,
						   2130772082,
						   2130772083,
						   2130772084,
						   2130772085,
						   2130772086,
						   2130772087,
						   2130772088,
						   2130772089,
						   2130772090,
						   2130772091,
						   2130772092,
						   2130772093,
						   2130772094,
						   2130772095,
						   2130772096,
						   2130772097,
						   2130772098,
						   2130772099,
						   2130772100,
						   2130772101,
						   2130772102,
						   2130772103,
						   2130772104,
						   2130772105,
						   2130772106,
						   2130772107,
						   2130772108,
						   2130772109,
						   2130772110,
						   2130772111,
						   2130772112,
						   2130772113,
						   2130772114,
						   2130772115,
						   2130772116,
						   2130772117,
						   2130772118,
						   2130772119,
						   2130772120,
						   2130772121,
						   2130772122,
						   2130772123,
						   2130772124,
						   2130772125,
						   2130772126,
						   2130772127,
						   2130772128,
						   2130772129,
						   2130772130,
						   2130772131,
						   2130772132,
						   2130772133,
						   2130772134,
						   2130772135,
						   2130772136,
						   2130772137,
						   2130772138,
						   2130772139,
						   2130772140,
						   2130772141,
						   2130772142,
						   2130772143,
						   2130772144,
						   2130772145,
						   2130772146,
						   2130772147,
						   2130772148,
						   2130772149,
						   2130772150,
						   2130772151,
						   2130772152,
						   2130772153,
						   2130772154,
						   2130772155,
						   2130772156,
						   2130772157,
						   2130772158,
						   2130772159,
						   2130772160,
						   2130772161,
						   2130772162,
						   2130772163,
						   2130772164,
						   2130772165,
						   2130772166,
						   2130772167,
						   2130772168,
						   2130772169,
						   2130772170,
						   2130772171,
						   2130772172,
						   2130772173,
						   2130772174,
						   2130772175,
						   2130772176,
						   2130772177,
						   2130772178,
						   2130772179,
						   2130772180,
						   2130772181,
						   2130772182,
						   2130772183};

			public static int[] BottomAppBar = new int[] {
						   2130772258,
						   2130772485,
						   2130772486,
						   2130772487,
						   2130772488,
						   2130772489};

			/// <summary>
			/// 10 entries. The last four, 2130772562 to 2130772565, are indices 6 to 9 here but 4
			/// to 7 in NavigationView.
			/// </summary>
			public static int[] BottomNavigationView = new int[] {
						   2130772037,
						   2130772490,
						   2130772491,
						   2130772492,
						   2130772493,
						   2130772494,
						   2130772562,
						   2130772563,
						   2130772564,
						   2130772565};

			public static int[] BottomSheetBehavior_Layout = new int[] {
						   2130772495,
						   2130772496,
						   2130772497,
						   2130772498};

			public static int[] ButtonBarLayout = new int[] {
						   2130772184};

			/// <summary>
			/// 13 entries: two small values, then eleven consecutive IDs from 2130771998 to
			/// 2130772008.
			/// </summary>
			public static int[] CardView = new int[] {
						   16843071,
						   16843072,
						   2130771998,
						   2130771999,
						   2130772000,
						   2130772001,
						   2130772002,
						   2130772003,
						   2130772004,
						   2130772005,
						   2130772006,
						   2130772007,
						   2130772008};

			/// <summary>
			/// 34 entries: five small values, four scattered IDs, then 25 consecutive IDs from
			/// 2130772499 to 2130772523 at indices 9 to 33.
			/// </summary>
			public static int[] Chip = new int[] {
						   16842804,
						   16842923,
						   16843039,
						   16843087,
						   16843237,
						   2130772218,
						   2130772453,
						   2130772457,
						   2130772459,
						   2130772499,
						   2130772500,
						   2130772501,
						   2130772502,
						   2130772503,
						   2130772504,
						   2130772505,
						   2130772506,
						   2130772507,
						   2130772508,
						   2130772509,
						   2130772510,
						   2130772511,
						   2130772512,
						   2130772513,
						   2130772514,
						   2130772515,
						   2130772516,
						   2130772517,
						   2130772518,
						   2130772519,
						   2130772520,
						   2130772521,
						   2130772522,
						   2130772523};

			public static int[] ChipGroup = new int[] {
						   2130772524,
						   2130772525,
						   2130772526,
						   2130772527,
						   2130772528,
						   2130772529};

			/// <summary>
			/// 16 entries. The first, 2130772012, is index 1 in ActionBar and index 2 in Toolbar;
			/// the remaining fifteen are consecutive.
			/// </summary>
			public static int[] CollapsingToolbarLayout = new int[] {
						   2130772012,
						   2130772530,
						   2130772531,
						   2130772532,
						   2130772533,
						   2130772534,
						   2130772535,
						   2130772536,
						   2130772537,
						   2130772538,
						   2130772539,
						   2130772540,
						   2130772541,
						   2130772542,
						   2130772543,
						   2130772544};

			public static int[] CollapsingToolbarLayout_Layout = new int[] {
						   2130772545,
						   2130772546};

			/// <summary>
			/// 3 entries. Index 0 holds the same value as index 0 of GradientColorItem.
			/// </summary>
			public static int[] ColorStateListItem = new int[] {
						   16843173,
						   16843551,
						   2130772637};

			public static int[] CompoundButton = new int[] {
						   16843015,
						   2130772185,
						   2130772186};

			public static int[] CoordinatorLayout = new int[] {
						   2130772629,
						   2130772630};

			public static int[] CoordinatorLayout_Layout = new int[] {
						   16842931,
						   2130772631,
						   2130772632,
						   2130772633,
						   2130772634,
						   2130772635,
						   2130772636};

			/// <summary>
			/// Both IDs also appear in MaterialComponentsTheme, at indices 5 and 6.
			/// </summary>
			public static int[] DesignTheme = new int[] {
						   2130772446,
						   2130772447};

			public static int[] DrawableStates = new int[] {
						   2130772697};

			/// <summary>
			/// Eight consecutive IDs, 2130772187 to 2130772194.
			/// </summary>
			public static int[] DrawerArrowToggle = new int[] {
						   2130772187,
						   2130772188,
						   2130772189,
						   2130772190,
						   2130772191,
						   2130772192,
						   2130772193,
						   2130772194};

			/// <summary>
			/// 13 entries. 2130772258 and 2130772259 at indices 1 and 2 also appear in
			/// ViewBackgroundHelper and MaterialButton.
			/// </summary>
			public static int[] FloatingActionButton = new int[] {
						   2130772037,
						   2130772258,
						   2130772259,
						   2130772453,
						   2130772457,
						   2130772459,
						   2130772547,
						   2130772548,
						   2130772549,
						   2130772550,
						   2130772551,
						   2130772552,
						   2130772553};

			public static int[] FloatingActionButton_Behavior_Layout = new int[] {
						   2130772554};

			public static int[] FlowLayout = new int[] {
						   2130772555,
						   2130772556};

			/// <summary>
			/// Six consecutive IDs, 2130772638 to 2130772643. FontFamilyFont continues the run from
			/// 2130772644 after its five small values.
			/// </summary>
			public static int[] FontFamily = new int[] {
						   2130772638,
						   2130772639,
						   2130772640,
						   2130772641,
						   2130772642,
						   2130772643};

			public static int[] FontFamilyFont = new int[] {
						   16844082,
						   16844083,
						   16844095,
						   16844143,
						   16844144,
						   2130772644,
						   2130772645,
						   2130772646,
						   2130772647,
						   2130772648};

			public static int[] ForegroundLinearLayout = new int[] {
						   16843017,
						   16843264,
						   2130772557};

			/// <summary>
			/// 12 entries, all in the smaller range.
			/// </summary>
			public static int[] GradientColor = new int[] {
						   16843165,
						   16843166,
						   16843169,
						   16843170,
						   16843171,
						   16843172,
						   16843265,
						   16843275,
						   16844048,
						   16844049,
						   16844050,
						   16844051};

			public static int[] GradientColorItem = new int[] {
						   16843173,
						   16844052};

			/// <summary>
			/// 51 consecutive IDs, 2130772260 to 2130772310. Together with LeanbackOnboardingTheme
			/// (9) and LeanbackTheme (67), they form one unbroken run of 127 IDs split across three
			/// arrays.
			/// </summary>
			public static int[] LeanbackGuidedStepTheme = new int[] {
						   2130772260,
						   2130772261,
						   2130772262,
						   2130772263,
						   2130772264,
						   2130772265,
						   2130772266,
						   2130772267,
						   2130772268,
						   2130772269,
						   2130772270,
						   2130772271,
						   2130772272,
						   2130772273,
						   2130772274,
						   2130772275,
						   2130772276,
						   2130772277,
						   2130772278,
						   2130772279,
						   2130772280,
						   2130772281,
						   2130772282,
						   2130772283,
						   2130772284,
						   2130772285,
						   2130772286,
						   2130772287,
						   2130772288,
						   2130772289,
						   2130772290,
						   2130772291,
						   2130772292,
						   2130772293,
						   2130772294,
						   2130772295,
						   2130772296,
						   2130772297,
						   2130772298,
						   2130772299,
						   2130772300,
						   2130772301,
						   2130772302,
						   2130772303,
						   2130772304,
						   2130772305,
						   2130772306,
						   2130772307,
						   2130772308,
						   2130772309,
						   2130772310};

			public static int[] LeanbackOnboardingTheme = new int[] {
						   2130772311,
						   2130772312,
						   2130772313,
						   2130772314,
						   2130772315,
						   2130772316,
						   2130772317,
						   2130772318,
						   2130772319};

			/// <summary>
			/// 67 consecutive IDs, 2130772320 to 2130772386, so ID 2130772320+k is index k.
			/// </summary>
			public static int[] LeanbackTheme = new int[] {
						   2130772320,
						   2130772321,
						   2130772322,
						   2130772323,
						   2130772324,
						   2130772325,
						   2130772326,
						   2130772327,
						   2130772328,
						   2130772329,
						   2130772330,
						   2130772331,
						   2130772332,
						   2130772333,
						   2130772334,
						   2130772335,
						   2130772336,
						   2130772337,
						   2130772338,
						   2130772339,
						   2130772340,
						   2130772341,
						   2130772342,
						   2130772343,
						   2130772344,
						   2130772345,
						   2130772346,
						   2130772347,
						   2130772348,
						   2130772349,
						   2130772350,
						   2130772351,
						   2130772352,
						   2130772353,
						   2130772354,
						   2130772355,
						   2130772356,
						   2130772357,
						   2130772358,
						   2130772359,
						   2130772360,
						   2130772361,
						   2130772362,
						   2130772363,
						   2130772364,
						   2130772365,
						   2130772366,
						   2130772367,
						   2130772368,
						   2130772369,
						   2130772370,
						   2130772371,
						   2130772372,
						   2130772373,
						   2130772374,
						   2130772375,
						   2130772376,
						   2130772377,
						   2130772378,
						   2130772379,
						   2130772380,
						   2130772381,
						   2130772382,
						   2130772383,
						   2130772384,
						   2130772385,
						   2130772386};

			/// <summary>
			/// 9 entries: five small values, then 2130772020 and three consecutive IDs from
			/// 2130772195.
			/// </summary>
			public static int[] LinearLayoutCompat = new int[] {
						   16842927,
						   16842948,
						   16843046,
						   16843047,
						   16843048,
						   2130772020,
						   2130772195,
						   2130772196,
						   2130772197};

			public static int[] LinearLayoutCompat_Layout = new int[] {
						   16842931,
						   16842996,
						   16842997,
						   16843137};

			public static int[] ListPopupWindow = new int[] {
						   16843436,
						   16843437};

			/// <summary>
			/// Three consecutive IDs starting at 2130771968, the lowest value of that magnitude
			/// anywhere in this file.
			/// </summary>
			public static int[] LoadingImageView = new int[] {
						   2130771968,
						   2130771969,
						   2130771970};

			/// <summary>
			/// 16 entries. 2130772460 and 2130772461 at indices 10 and 11 make up all of
			/// MaterialCardView, where they are indices 0 and 1.
			/// </summary>
			public static int[] MaterialButton = new int[] {
						   16843191,
						   16843192,
						   16843193,
						   16843194,
						   2130772018,
						   2130772206,
						   2130772207,
						   2130772258,
						   2130772259,
						   2130772457,
						   2130772460,
						   2130772461,
						   2130772558,
						   2130772559,
						   2130772560,
						   2130772561};

			public static int[] MaterialCardView = new int[] {
						   2130772460,
						   2130772461};

			/// <summary>
			/// 32 entries, mostly short runs. The last, 2130772573 at index 31, is also index 1 of
			/// Snackbar.
			/// </summary>
			public static int[] MaterialComponentsTheme = new int[] {
						   2130772148,
						   2130772149,
						   2130772150,
						   2130772157,
						   2130772171,
						   2130772446,
						   2130772447,
						   2130772448,
						   2130772449,
						   2130772450,
						   2130772451,
						   2130772452,
						   2130772454,
						   2130772455,
						   2130772456,
						   2130772458,
						   2130772462,
						   2130772463,
						   2130772464,
						   2130772465,
						   2130772466,
						   2130772467,
						   2130772468,
						   2130772469,
						   2130772470,
						   2130772471,
						   2130772472,
						   2130772473,
						   2130772474,
						   2130772475,
						   2130772476,
						   2130772573};

			public static int[] MediaRouteButton = new int[] {
						   16843071,
						   16843072,
						   2130771995,
						   2130771996};

			public static int[] MenuGroup = new int[] {
						   16842766,
						   16842960,
						   16843156,
						   16843230,
						   16843231,
						   16843232};

			/// <summary>
			/// 23 entries: thirteen small values, then ten consecutive IDs from 2130772198. The
			/// last two are also indices 5 and 6 of MaterialButton.
			/// </summary>
			public static int[] MenuItem = new int[] {
						   16842754,
						   16842766,
						   16842960,
						   16843014,
						   16843156,
						   16843230,
						   16843231,
						   16843233,
						   16843234,
						   16843235,
						   16843236,
						   16843237,
						   16843375,
						   2130772198,
						   2130772199,
						   2130772200,
						   2130772201,
						   2130772202,
						   2130772203,
						   2130772204,
						   2130772205,
						   2130772206,
						   2130772207};

			public static int[] MenuView = new int[] {
						   16842926,
						   16843052,
						   16843053,
						   16843054,
						   16843055,
						   16843056,
						   16843057,
						   2130772208,
						   2130772209};

			/// <summary>
			/// 12 entries: four leading values, then eight consecutive IDs from 2130772562 to
			/// 2130772569.
			/// </summary>
			public static int[] NavigationView = new int[] {
						   16842964,
						   16842973,
						   16843039,
						   2130772037,
						   2130772562,
						   2130772563,
						   2130772564,
						   2130772565,
						   2130772566,
						   2130772567,
						   2130772568,
						   2130772569};

			public static int[] PagingIndicator = new int[] {
						   2130772387,
						   2130772388,
						   2130772389,
						   2130772390,
						   2130772391,
						   2130772392,
						   2130772393};

			public static int[] PopupWindow = new int[] {
						   16843126,
						   16843465,
						   2130772210};

			public static int[] PopupWindowBackgroundState = new int[] {
						   2130772211};

			/// <summary>
			/// Twelve consecutive IDs, 2130772713 to 2130772724, the highest values in this file.
			/// </summary>
			public static int[] ProgressWheel = new int[] {
						   2130772713,
						   2130772714,
						   2130772715,
						   2130772716,
						   2130772717,
						   2130772718,
						   2130772719,
						   2130772720,
						   2130772721,
						   2130772722,
						   2130772723,
						   2130772724};

			public static int[] RecycleListView = new int[] {
						   2130772212,
						   2130772213};

			/// <summary>
			/// 11 entries: two small values, then nine consecutive IDs from 2130771974.
			/// </summary>
			public static int[] RecyclerView = new int[] {
						   16842948,
						   16842993,
						   2130771974,
						   2130771975,
						   2130771976,
						   2130771977,
						   2130771978,
						   2130771979,
						   2130771980,
						   2130771981,
						   2130771982};

			public static int[] ScrimInsetsFrameLayout = new int[] {
						   2130772570};

			public static int[] ScrollingViewBehavior_Layout = new int[] {
						   2130772571};

			/// <summary>
			/// 17 entries: four small values, then thirteen consecutive IDs from 2130772214 to
			/// 2130772226.
			/// </summary>
			public static int[] SearchView = new int[] {
						   16842970,
						   16843039,
						   16843296,
						   16843364,
						   2130772214,
						   2130772215,
						   2130772216,
						   2130772217,
						   2130772218,
						   2130772219,
						   2130772220,
						   2130772221,
						   2130772222,
						   2130772223,
						   2130772224,
						   2130772225,
						   2130772226};

			/// <summary>
			/// Nine consecutive IDs, 2130772688 to 2130772696. The next ID, 2130772697, is the only
			/// entry of DrawableStates.
			/// </summary>
			public static int[] SfBusyIndicator = new int[] {
						   2130772688,
						   2130772689,
						   2130772690,
						   2130772691,
						   2130772692,
						   2130772693,
						   2130772694,
						   2130772695,
						   2130772696};

			/// <summary>
			/// Thirteen consecutive IDs, 2130772675 to 2130772687, which sit just after SfPicker's
			/// run.
			/// </summary>
			public static int[] SfCarousel = new int[] {
						   2130772675,
						   2130772676,
						   2130772677,
						   2130772678,
						   2130772679,
						   2130772680,
						   2130772681,
						   2130772682,
						   2130772683,
						   2130772684,
						   2130772685,
						   2130772686,
						   2130772687};

			public static int[] SfCheckBox = new int[] {
						   2130772698,
						   2130772699,
						   2130772700};

			/// <summary>
			/// 26 consecutive IDs, 2130772649 to 2130772674, so the last is index 25.
			/// </summary>
			public static int[] SfPicker = new int[] {
						   2130772649,
						   2130772650,
						   2130772651,
						   2130772652,
						   2130772653,
						   2130772654,
						   2130772655,
						   2130772656,
						   2130772657,
						   2130772658,
						   2130772659,
						   2130772660,
						   2130772661,
						   2130772662,
						   2130772663,
						   2130772664,
						   2130772665,
						   2130772666,
						   2130772667,
						   2130772668,
						   2130772669,
						   2130772670,
						   2130772671,
						   2130772672,
						   2130772673,
						   2130772674};

			/// <summary>
			/// Twelve consecutive IDs, 2130772701 to 2130772712, which follow SfCheckBox's three.
			/// </summary>
			public static int[] SfSegmentedControl = new int[] {
						   2130772701,
						   2130772702,
						   2130772703,
						   2130772704,
						   2130772705,
						   2130772706,
						   2130772707,
						   2130772708,
						   2130772709,
						   2130772710,
						   2130772711,
						   2130772712};

			public static int[] SignInButton = new int[] {
						   2130771971,
						   2130771972,
						   2130771973};

			public static int[] Snackbar = new int[] {
						   2130772572,
						   2130772573};

			public static int[] SnackbarLayout = new int[] {
						   16843039,
						   2130772037,
						   2130772574};

			public static int[] Spinner = new int[] {
						   16842930,
						   16843126,
						   16843131,
						   16843362,
						   2130772038};

			public static int[] StateListDrawable = new int[] {
						   16843036,
						   16843156,
						   16843157,
						   16843158,
						   16843532,
						   16843533};

			public static int[] StateListDrawableItem = new int[] {
						   16843161};

			/// <summary>
			/// 14 entries: three small values, then eleven consecutive IDs from 2130772227 to
			/// 2130772237.
			/// </summary>
			public static int[] SwitchCompat = new int[] {
						   16843044,
						   16843045,
						   16843074,
						   2130772227,
						   2130772228,
						   2130772229,
						   2130772230,
						   2130772231,
						   2130772232,
						   2130772233,
						   2130772234,
						   2130772235,
						   2130772236,
						   2130772237};

			public static int[] TabItem = new int[] {
						   16842754,
						   16842994,
						   16843087};

			/// <summary>
			/// 25 consecutive IDs, 2130772575 to 2130772599.
			/// </summary>
			public static int[] TabLayout = new int[] {
						   2130772575,
						   2130772576,
						   2130772577,
						   2130772578,
						   2130772579,
						   2130772580,
						   2130772581,
						   2130772582,
						   2130772583,
						   2130772584,
						   2130772585,
						   2130772586,
						   2130772587,
						   2130772588,
						   2130772589,
						   2130772590,
						   2130772591,
						   2130772592,
						   2130772593,
						   2130772594,
						   2130772595,
						   2130772596,
						   2130772597,
						   2130772598,
						   2130772599};

			/// <summary>
			/// 13 entries. The last two, 2130772055 and 2130772061, are indices 1 and 7 of
			/// AppCompatTextView.
			/// </summary>
			public static int[] TextAppearance = new int[] {
						   16842901,
						   16842902,
						   16842903,
						   16842904,
						   16842906,
						   16842907,
						   16843105,
						   16843106,
						   16843107,
						   16843108,
						   16843692,
						   2130772055,
						   2130772061};

			/// <summary>
			/// 28 entries: two small values, then 26 consecutive IDs from 2130772600 to 2130772625.
			/// </summary>
			public static int[] TextInputLayout = new int[] {
						   16842906,
						   16843088,
						   2130772600,
						   2130772601,
						   2130772602,
						   2130772603,
						   2130772604,
						   2130772605,
						   2130772606,
						   2130772607,
						   2130772608,
						   2130772609,
						   2130772610,
						   2130772611,
						   2130772612,
						   2130772613,
						   2130772614,
						   2130772615,
						   2130772616,
						   2130772617,
						   2130772618,
						   2130772619,
						   2130772620,
						   2130772621,
						   2130772622,
						   2130772623,
						   2130772624,
						   2130772625};

			public static int[] ThemeEnforcement = new int[] {
						   16842804,
						   2130772626,
						   2130772627};

			/// <summary>
			/// 29 entries, mixing short runs from ActionBar's range with seventeen consecutive IDs
			/// from 2130772238 to 2130772254 at indices 12 to 28.
			/// </summary>
			public static int[] Toolbar = new int[] {
						   16842927,
						   16843072,
						   2130772012,
						   2130772015,
						   2130772019,
						   2130772031,
						   2130772032,
						   2130772033,
						   2130772034,
						   2130772035,
						   2130772036,
						   2130772038,
						   2130772238,
						   2130772239,
						   2130772240,
						   2130772241,
						   2130772242,
						   2130772243,
						   2130772244,
						   2130772245,
						   2130772246,
						   2130772247,
						   2130772248,
						   2130772249,
						   2130772250,
						   2130772251,
						   2130772252,
						   2130772253,
						   2130772254};

			public static int[] View = new int[] {
						   16842752,
						   16842970,
						   2130772255,
						   2130772256,
						   2130772257};

			public static int[] ViewBackgroundHelper = new int[] {
						   16842964,
						   2130772258,
						   2130772259};

			public static int[] ViewStubCompat = new int[] {
						   16842960,
						   16842994,
						   16842995};

			/// <summary>
			/// Eight consecutive IDs, 2130772394 to 2130772401. lbBaseCardView_Layout takes the
			/// next one, 2130772402.
			/// </summary>
			public static int[] lbBaseCardView = new int[] {
						   2130772394,
						   2130772395,
						   2130772396,
						   2130772397,
						   2130772398,
						   2130772399,
						   2130772400,
						   2130772401};

			public static int[] lbBaseCardView_Layout = new int[] {
						   2130772402};

			/// <summary>
			/// 9 entries: three small values, then six consecutive IDs from 2130772403.
			/// </summary>
			public static int[] lbBaseGridView = new int[] {
						   16842927,
						   16843028,
						   16843029,
						   2130772403,
						   2130772404,
						   2130772405,
						   2130772406,
						   2130772407,
						   2130772408};

			public static int[] lbDatePicker = new int[] {
						   16843583,
						   16843584,
						   2130772409};

			public static int[] lbHorizontalGridView = new int[] {
						   2130772410,
						   2130772411};

			public static int[] lbImageCardView = new int[] {
						   2130772412,
						   2130772413};

			/// <summary>
			/// Sixteen consecutive IDs, 2130772414 to 2130772429.
			/// </summary>
			public static int[] lbPlaybackControlsActionIcons = new int[] {
						   2130772414,
						   2130772415,
						   2130772416,
						   2130772417,
						   2130772418,
						   2130772419,
						   2130772420,
						   2130772421,
						   2130772422,
						   2130772423,
						   2130772424,
						   2130772425,
						   2130772426,
						   2130772427,
						   2130772428,
						   2130772429};

			public static int[] lbResizingTextView = new int[] {
						   2130772430,
						   2130772431,
						   2130772432,
						   2130772433,
						   2130772434};

			public static int[] lbSearchOrbView = new int[] {
						   2130772435,
						   2130772436,
						   2130772437,
						   2130772438};

			/// <summary>
			/// 4 entries: three small values, then 2130772439.
			/// </summary>
			public static int[] lbSlide = new int[] {
						   16843073,
						   16843160,
						   16843746,
						   2130772439};

			public static int[] lbTimePicker = new int[] {
						   2130772440,
						   2130772441};

			/// <summary>
			/// The last table in the class. Its two IDs, 2130772442 and 2130772443, are
			/// consecutive.
			/// </summary>
			public static int[] lbVerticalGridView = new int[] {
						   2130772442,
						   2130772443};
		}
	}
}
#pragma warning restore 1591
