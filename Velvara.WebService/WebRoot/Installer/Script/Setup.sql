CREATE TABLE [Velvara_Admin] ([AdminID] int IDENTITY(1,1) NOT NULL PRIMARY KEY, [LoginName] nvarchar(50) NOT NULL, [LoginPass] nvarchar(50) NOT NULL, [UserName] nvarchar(50) NULL, [Email] nvarchar(100) NULL)
GO
CREATE TABLE [Velvara_Category] ([CategoryID] int IDENTITY(1,1) NOT NULL PRIMARY KEY, [CategoryName] nvarchar(50) NOT NULL, [SaveName] nvarchar(50) NOT NULL, [SeoKey] nvarchar(255) NULL, [SeoDes] nvarchar(255) NULL)
GO
CREATE TABLE [Velvara_Comic] ([ComicID] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY, [CategoryID] int NOT NULL, [Author] nvarchar(50) NULL, [FaceExt] nvarchar(10) NULL, [Initial] nchar(1) NULL, [ComicName] nvarchar(100) NOT NULL, [OtherName] nvarchar(100) NULL, [State] int NOT NULL, [Tag] nvarchar(100) NULL, [Intro] ntext NULL, [Language] int NOT NULL, [Color] int NOT NULL, [IsTop] bit NOT NULL, [IsCheck] bit NOT NULL, [Visit] int NOT NULL, [JoinTime] datetime NOT NULL, [LastTime] datetime NOT NULL)
GO
CREATE TABLE [Velvara_Volume] ([VolumeID] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY, [ComicID] bigint NOT NULL, [VolumeName] nvarchar(100) NOT NULL, [OrderID] int NOT NULL)
GO
CREATE TABLE [Velvara_Chapter] ([ChapterID] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY, [VolumeID] bigint NOT NULL, [ImgPath] nvarchar(255) NOT NULL, [OrderID] int NOT NULL)
GO
CREATE TABLE [Velvara_Link] ([LinkID] int IDENTITY(1,1) NOT NULL PRIMARY KEY, [LinkName] nvarchar(50) NOT NULL, [LinkUrl] nvarchar(255) NOT NULL, [IsCheck] bit NOT NULL)
GO
CREATE TABLE [Velvara_Note] ([NoteID] int IDENTITY(1,1) NOT NULL PRIMARY KEY, [AdminID] int NOT NULL, [Title] nvarchar(100) NOT NULL, [Content] ntext NULL, [Url] nvarchar(255) NULL, [IsTop] bit NOT NULL, [PostTime] datetime NOT NULL, [PostIP] nvarchar(50) NULL)
GO
CREATE TABLE [Velvara_Setting] ([SetID] int NOT NULL PRIMARY KEY, [BottomDesc] ntext NULL, [CopyRight] ntext NULL, [Description] ntext NULL, [Ext] nvarchar(10) NOT NULL, [KeyWords] ntext NULL, [Locale] nvarchar(20) NOT NULL, [SaveFace] nvarchar(100) NOT NULL, [SiteTitle] nvarchar(100) NOT NULL, [SiteUrl] nvarchar(255) NOT NULL, [Theme] nvarchar(50) NOT NULL)
GO
