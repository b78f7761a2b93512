/*
 * Keeps one process-wide copy of every settings table, held twice: once as read from the default
 * database and once from the user database. Load queries both databases in that order through
 * DBAccess and fills the Default and User property pairs from the same set of queries, so each
 * pair mirrors one table. The properties only get and set references, so callers share the stored
 * objects and can replace them; no code here replaces CompileInfo.
 */
using IxbeZo.CadLib;
using System.Collections.Generic;
using System.Linq;

namespace IxbeZo.Data.Storage {
	public sealed class SettingsStorage {
		/// <summary>
		/// The private constructor and the eagerly created static instance make Instance the only
		/// way to reach this store.
		/// </summary>
		private SettingsStorage() {
		}

		/// <summary>
		/// Created by the static initializer, so the store exists before any Load call; until Load
		/// runs, every settings field except compileInfo is null.
		/// </summary>
		private static SettingsStorage instance = new SettingsStorage();
		private CompileInfo compileInfo = new CompileInfo();
		private Setting defaultSetting;
		private Setting userSetting;
		private SettingImage defaultSettingImage;
		private SettingImage userSettingImage;
		private RoomType defaultRoomType;
		private RoomType userRoomType;
		private List<RoomGroupList> defaultRoomGroupList;
		private List<RoomGroupList> userRoomGroupList;
		private List<RoomList> defaultRoomList;
		private List<RoomList> userRoomList;
		private List<RoomListName> defaultRoomListName;
		private List<RoomListName> userRoomListName;
		private List<BihinGroupList> defaultBihinGroupList;
		private List<BihinGroupList> userBihinGroupList;
		private List<BihinList> defaultBihinList;
		private List<BihinList> userBihinList;
		private List<TateguGroupList> defaultTateguGroupList;
		private List<TateguGroupList> userTateguGroupList;
		private List<TateguList> defaultTateguList;
		private List<TateguList> userTateguList;
		private List<FloorList> defaultFloorList;
		private List<FloorList> userFloorList;
		private List<ColorPatternList> defaultColorPatternList;
		private List<ColorPatternList> userColorPatternList;
		private List<ColorPattern> defaultColorPattern;
		private List<ColorPattern> userColorPattern;

		public static SettingsStorage Instance {
			get { return instance; }
		}

		/// <summary>
		/// 既定DBとユーザーDBから全ての設定を読み込む. 起動時に呼ぶ.
		/// </summary>
		public void Load() {
			// The two calls write disjoint fields. If the user load throws, the default half is
			// already filled and the user half keeps its earlier values.
			Load(DBAccess.GetDefaultConnectionString(), true);
			Load(DBAccess.GetUserConnectionString(), false);
		}

		/// <summary>
		/// Runs the same thirteen queries against whichever connection string it is given; only
		/// isDefault decides which half receives the results. Adding a table means adding a query
		/// here and an assignment in both branches.
		/// </summary>
		private void Load(string cs, bool isDefault) {
			var setting = DBAccess.SelectSetting(cs);
			// Only the first row is kept for the single-record tables; FirstOrDefault yields null
			// when the table has no rows, so these properties can be null after a load.
			var settingImage = DBAccess.Select<SettingImage>(cs).FirstOrDefault();
			var roomType = DBAccess.Select<RoomType>(cs).FirstOrDefault();
			var roomGroupList = DBAccess.SelectRoomGroupList(cs);
			var roomList = DBAccess.SelectRoomList(cs);
			var roomListName = DBAccess.SelectRoomListName(cs);
			var bihinGroupList = DBAccess.Select<BihinGroupList>(cs);
			var bihinList = DBAccess.Select<BihinList>(cs);
			var tateguGroupList = DBAccess.Select<TateguGroupList>(cs);
			var tateguList = DBAccess.Select<TateguList>(cs);
			var floorList = DBAccess.Select<FloorList>(cs);
			var colorPatternList = DBAccess.Select<ColorPatternList>(cs);
			var colorPattern = DBAccess.Select<ColorPattern>(cs);
			// All queries finish before any assignment, so a query that throws leaves this half's
			// previous values untouched rather than partly replaced.
			if (isDefault) {
				DefaultSetting = setting;
				DefaultSettingImage = settingImage;
				DefaultRoomType = roomType;
				DefaultRoomGroupList = roomGroupList;
				DefaultRoomList = roomList;
				DefaultRoomListName = roomListName;
				DefaultBihinGroupList = bihinGroupList;
				DefaultBihinList = bihinList;
				DefaultTateguGroupList = tateguGroupList;
				DefaultTateguList = tateguList;
				DefaultFloorList = floorList;
				DefaultColorPatternList = colorPatternList;
				DefaultColorPattern = colorPattern;
			} else {
				UserSetting = setting;
				UserSettingImage = settingImage;
				UserRoomType = roomType;
				UserRoomGroupList = roomGroupList;
				UserRoomList = roomList;
				UserRoomListName = roomListName;
				UserBihinGroupList = bihinGroupList;
				UserBihinList = bihinList;
				UserTateguGroupList = tateguGroupList;
				UserTateguList = tateguList;
				UserFloorList = floorList;
				UserColorPatternList = colorPatternList;
				UserColorPattern = colorPattern;
			}
		}

		/// <summary>
		/// This property has a getter only, so callers read and change the single CompileInfo
		/// object in place.
		/// </summary>
		public CompileInfo CompileInfo {
			get {
				return compileInfo;
			}
		}

		/// <summary>
		/// Each Default/User pair is a plain field wrapper; the setters neither copy nor validate,
		/// so assigning from outside replaces what Load stored.
		/// </summary>
		public Setting DefaultSetting {
			get {
				return defaultSetting;
			}
			set {
				defaultSetting = value;
			}
		}

		public Setting UserSetting {
			get {
				return userSetting;
			}
			set {
				userSetting = value;
			}
		}

		public SettingImage DefaultSettingImage {
			get {
				return defaultSettingImage;
			}
			set {
				defaultSettingImage = value;
			}
		}

		public SettingImage UserSettingImage {
			get {
				return userSettingImage;
			}
			set {
				userSettingImage = value;
			}
		}

		public RoomType DefaultRoomType {
			get {
				return defaultRoomType;
			}
			set {
				defaultRoomType = value;
			}
		}

		public RoomType UserRoomType {
			get {
				return userRoomType;
			}
			set {
				userRoomType = value;
			}
		}

		/// <summary>
		/// The list properties hand out the stored list itself, so a change made through one caller
		/// is seen by every other reader of Instance.
		/// </summary>
		public List<RoomGroupList> DefaultRoomGroupList {
			get {
				return defaultRoomGroupList;
			}
			set {
				defaultRoomGroupList = value;
			}
		}

		public List<RoomGroupList> UserRoomGroupList {
			get {
				return userRoomGroupList;
			}
			set {
				userRoomGroupList = value;
			}
		}

		public List<RoomList> DefaultRoomList {
			get {
				return defaultRoomList;
			}
			set {
				defaultRoomList = value;
			}
		}

		public List<RoomList> UserRoomList {
			get {
				return userRoomList;
			}
			set {
				userRoomList = value;
			}
		}

		public List<RoomListName> DefaultRoomListName {
			get {
				return defaultRoomListName;
			}
			set {
				defaultRoomListName = value;
			}
		}

		public List<RoomListName> UserRoomListName {
			get {
				return userRoomListName;
			}
			set {
				userRoomListName = value;
			}
		}

		public List<BihinGroupList> DefaultBihinGroupList {
			get {
				return defaultBihinGroupList;
			}
			set {
				defaultBihinGroupList = value;
			}
		}

		public List<BihinGroupList> UserBihinGroupList {
			get {
				return userBihinGroupList;
			}
			set {
				userBihinGroupList = value;
			}
		}

		public List<BihinList> DefaultBihinList {
			get {
				return defaultBihinList;
			}
			set {
				defaultBihinList = value;
			}
		}

		public List<BihinList> UserBihinList {
			get {
				return userBihinList;
			}
			set {
				userBihinList = value;
			}
		}

		public List<TateguGroupList> DefaultTateguGroupList {
			get {
				return defaultTateguGroupList;
			}
			set {
				defaultTateguGroupList = value;
			}
		}

		public List<TateguGroupList> UserTateguGroupList {
			get {
				return userTateguGroupList;
			}
			set {
				userTateguGroupList = value;
			}
		}

		public List<TateguList> DefaultTateguList {
			get {
				return defaultTateguList;
			}
			set {
				defaultTateguList = value;
			}
		}

		public List<TateguList> UserTateguList {
			get {
				return userTateguList;
			}
			set {
				userTateguList = value;
			}
		}

		public List<FloorList> DefaultFloorList {
			get {
				return defaultFloorList;
			}
			set {
				defaultFloorList = value;
			}
		}

		public List<FloorList> UserFloorList {
			get {
				return userFloorList;
			}
			set {
				userFloorList = value;
			}
		}

		public List<ColorPatternList> DefaultColorPatternList {
			get {
				return defaultColorPatternList;
			}
			set {
				defaultColorPatternList = value;
			}
		}

		public List<ColorPatternList> UserColorPatternList {
			get {
				return userColorPatternList;
			}
			set {
				userColorPatternList = value;
			}
		}

		public List<ColorPattern> DefaultColorPattern {
			get {
				return defaultColorPattern;
			}
			set {
				defaultColorPattern = value;
			}
		}

		/// <summary>
		/// As with every pair, the user value is not merged with the default here; choosing between
		/// or combining the two is left to the caller.
		/// </summary>
		public List<ColorPattern> UserColorPattern {
			get {
				return userColorPattern;
			}
			set {
				userColorPattern = value;
			}
		}
	}
}
