CREATE TABLE CacheApp(
    AppId TEXT PRIMARY KEY,
    ApkName TEXT,
    AppName TEXT,
    PackageName TEXT,
    VersionName TEXT,
    VersionCode INTEGER);

CREATE TABLE OperatorLog(
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Status INTEGER,
    PhoneUa TEXT,
    IMEI TEXT,
    IMIS TEXT,
    IntallTime INTEGER,
    TimeTicks INTEGER,
    Time TEXT,
    SectionId TEXT,
    AppId TEXT,
    AppName TEXT,
    PackageName TEXT,
    VersionCode INTEGER,
    VersionName TEXT,
    UserId TEXT,
    ErrorCode INTEGER);

CREATE TABLE Phone(
    PhoneID TEXT PRIMARY KEY,
    PhoneDeviceDriverID TEXT,
    Brand TEXT,
    PhoneUA TEXT,
    VendorID TEXT,
    ProductID TEXT,
    Manufacturer TEXT,
    Product TEXT,
    SkinDownLoadUrl TEXT,
    SkinWidth REAL,
    SkinHeight REAL,
    ScreenWidth REAL,
    ScreenHeight REAL,
    X INTEGER,
    Y INTEGER,
    ImgPath TEXT);

CREATE TABLE PhoneDeviceVesion(
    PhoneDeviceVersionID TEXT PRIMARY KEY,
    Content TEXT,
    Vesion TEXT,
    Date TEXT);

CREATE TABLE PhoneDeviceDriver(
    PhoneDeviceDriverID TEXT PRIMARY KEY,
    PhoneDeviceVersionID TEXT,
    Vesion TEXT,
    DownURL TEXT,
    SavePath TEXT,
    InstallMethod INTEGER,
    DownLoadStatus INTEGER DEFAULT 0);
