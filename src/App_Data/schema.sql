-- SharePint's database (SQLite): one table per entity set of SharePint.Context.SPContext, one
-- column per property. start.sh makes src/App_Data/SharePint.db from this file when it is missing.
-- The tables here and src/Context/SPContext.{csdl,ssdl,msl} are generated from the entity classes:
-- after adding a property, run `python3 src/App_Data/mapping.py` (it keeps the Seed section below).
-- DateTime is stored as text 'yyyy-MM-dd HH:mm:ss.fff' (sorts as time), bool as 0/1, decimal as a number.

CREATE TABLE "admininfo" (
  "a_id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "a_atid" nvarchar,
  "a_ciid" int NOT NULL DEFAULT 0,
  "a_loginname" nvarchar,
  "a_password" nvarchar,
  "a_time" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "a_name" nvarchar,
  "a_phone" nvarchar,
  "a_qiyong" bit NOT NULL DEFAULT 0,
  "GroupId" int NOT NULL DEFAULT 0,
  "a_pressid" int NOT NULL DEFAULT 0
);

CREATE TABLE "cpconfiginfo" (
  "c_id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "c_title" nvarchar,
  "c_ht" nvarchar,
  "no" int NOT NULL DEFAULT 0
);

CREATE TABLE "permissioninfo" (
  "p_id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "p_name" nvarchar,
  "p_url" nvarchar,
  "p_ptid" int NOT NULL DEFAULT 0,
  "p_pid" int NOT NULL DEFAULT 0,
  "p_level" int NOT NULL DEFAULT 0,
  "p_zhixing" nvarchar,
  "sort" int NOT NULL DEFAULT 0
);

CREATE TABLE "permissiontype" (
  "pt_id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "pt_name" nvarchar,
  "pt_img" nvarchar,
  "sort" int NOT NULL DEFAULT 0
);

CREATE TABLE "web__userbalance" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "UerId" int NOT NULL DEFAULT 0,
  "DoBalance" decimal(18,2) NOT NULL DEFAULT 0,
  "StartBalance" decimal(18,2) NOT NULL DEFAULT 0,
  "EndBalance" decimal(18,2) NOT NULL DEFAULT 0,
  "BalanceType" int NOT NULL DEFAULT 0,
  "Introduce" nvarchar,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime'))
);

CREATE TABLE "web_album" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Name" nvarchar,
  "Remark" nvarchar,
  "Image" nvarchar,
  "ClassId" int NOT NULL DEFAULT 0,
  "PersonName" nvarchar,
  "UserId" int,
  "Introduce" nvarchar,
  "Sort" int NOT NULL DEFAULT 0,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "ImageA" nvarchar,
  "BelongId" int NOT NULL DEFAULT 0,
  "IsShare" int NOT NULL DEFAULT 0,
  "CreatId" int NOT NULL DEFAULT 0,
  "FromId" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_cart" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "UerId" int NOT NULL DEFAULT 0,
  "WordId" int NOT NULL DEFAULT 0,
  "Sum" int NOT NULL DEFAULT 0,
  "WordName" nvarchar,
  "WordImage" nvarchar
);

CREATE TABLE "web_chapter" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "CourseId" int NOT NULL DEFAULT 0,
  "Name" nvarchar,
  "ChapterType" int NOT NULL DEFAULT 0,
  "IsFree" int NOT NULL DEFAULT 0,
  "VideoUrl" nvarchar,
  "MusicUrl" nvarchar,
  "ImageText" nvarchar,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "FileUrl" nvarchar,
  "Price" decimal(18,2) NOT NULL DEFAULT 0,
  "BelongId" int NOT NULL DEFAULT 0,
  "IsShare" int NOT NULL DEFAULT 0,
  "CreatId" int NOT NULL DEFAULT 0,
  "FromId" int NOT NULL DEFAULT 0,
  "Flag" int NOT NULL DEFAULT 0,
  "VideoImage" nvarchar,
  "SeeVideoUrl" nvarchar,
  "VideoTime" int NOT NULL DEFAULT 0,
  "coursetime" nvarchar,
  "GroupId" int NOT NULL DEFAULT 0,
  "NumId" int NOT NULL DEFAULT 0,
  "ModuleName" nvarchar,
  "FengMian" nvarchar,
  "Summary" nvarchar,
  "State" int NOT NULL DEFAULT 0,
  "CreateTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "OrganId" int NOT NULL DEFAULT 0,
  "Count" int NOT NULL DEFAULT 0,
  "SourceFile" nvarchar
);

CREATE TABLE "web_classtype" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Name" nvarchar,
  "Remark" nvarchar,
  "Image" nvarchar,
  "Sort" int NOT NULL DEFAULT 0,
  "BelongId" int NOT NULL DEFAULT 0,
  "IsShare" int NOT NULL DEFAULT 0,
  "CreatId" int NOT NULL DEFAULT 0,
  "FromId" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_course" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "CourseName" nvarchar,
  "CourseType" int NOT NULL DEFAULT 0,
  "CourseHour" int NOT NULL DEFAULT 0,
  "Image" nvarchar,
  "Price" decimal(18,2) NOT NULL DEFAULT 0,
  "TeacherName" nvarchar,
  "TeacherImage" nvarchar,
  "TeacherInstroduce" nvarchar,
  "CourseInstroduce" nvarchar,
  "LookSum" int NOT NULL DEFAULT 0,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "UpdateTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "IsEnd" int NOT NULL DEFAULT 0,
  "PayWay" int NOT NULL DEFAULT 0,
  "BelongId" int NOT NULL DEFAULT 0,
  "IsShare" int NOT NULL DEFAULT 0,
  "CreatId" int NOT NULL DEFAULT 0,
  "FromId" int NOT NULL DEFAULT 0,
  "Sort" int NOT NULL DEFAULT 0,
  "Flag" int NOT NULL DEFAULT 0,
  "VideoUrl" nvarchar,
  "GroupId" int NOT NULL DEFAULT 0,
  "oldPrice" decimal(18,2) NOT NULL DEFAULT 0
);

CREATE TABLE "web_file" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "UerId" int,
  "WordId" int,
  "Url" nvarchar,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "DelFlag" int NOT NULL DEFAULT 0,
  "Name" nvarchar,
  "IsPic" int NOT NULL DEFAULT 0,
  "Ext" nvarchar,
  "Type" int NOT NULL DEFAULT 0,
  "DownId" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_flash" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Name" nvarchar,
  "Image" nvarchar,
  "Url" nvarchar,
  "Sort" int NOT NULL DEFAULT 0,
  "Type" int NOT NULL DEFAULT 0,
  "PressId" int NOT NULL DEFAULT 0,
  "Flag" int NOT NULL DEFAULT 0,
  "Bohui" nvarchar
);

CREATE TABLE "web_givecoupon" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "CouponType" int NOT NULL DEFAULT 0,
  "RechargeId" int,
  "PrintSum" int NOT NULL DEFAULT 0,
  "ValidDay" int NOT NULL DEFAULT 0,
  "GiveSum" int NOT NULL DEFAULT 0,
  "Instroduce" nvarchar,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime'))
);

CREATE TABLE "web_styletype" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Name" nvarchar,
  "Image" nvarchar,
  "Remark" nvarchar,
  "Sort" int NOT NULL DEFAULT 0,
  "BelongId" int NOT NULL DEFAULT 0,
  "IsShare" int NOT NULL DEFAULT 0,
  "CreatId" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_user" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "OpenId" nvarchar,
  "NickName" nvarchar,
  "Remark" nvarchar,
  "HeadImgUrl" nvarchar,
  "Sex" int NOT NULL DEFAULT 0,
  "Country" nvarchar,
  "Province" nvarchar,
  "City" nvarchar,
  "Balance" decimal(18,2) NOT NULL DEFAULT 0,
  "Profit" decimal(18,2) NOT NULL DEFAULT 0,
  "ZfbAccount" nvarchar,
  "ZfbName" nvarchar,
  "Phone" nvarchar,
  "Mail" nvarchar,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "IsVip" int NOT NULL DEFAULT 0,
  "Ccids" nvarchar,
  "ShowQrcode" int NOT NULL DEFAULT 0,
  "Usershengri" nvarchar,
  "Userdianhua" nvarchar,
  "Userdiqu" nvarchar,
  "Userxuexiao" nvarchar,
  "Userzhuanye" nvarchar,
  "Renzheng" int NOT NULL DEFAULT 0,
  "PressId" int NOT NULL DEFAULT 0,
  "SharedQrcodeUrl" nvarchar,
  "SharedTime" datetime,
  "SharedImage" nvarchar,
  "stu_schoolid" int NOT NULL DEFAULT 0,
  "stu_collegeid" int NOT NULL DEFAULT 0,
  "stu_profession" int NOT NULL DEFAULT 0,
  "integral" int NOT NULL DEFAULT 0,
  "downVouher" int NOT NULL DEFAULT 0,
  "unionId" nvarchar
);

CREATE TABLE "web_usercollection" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "UerId" int NOT NULL DEFAULT 0,
  "CollectionType" int NOT NULL DEFAULT 0,
  "WordId" int,
  "AlbumId" int,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "PressId" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_usercoupon" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "UerId" int NOT NULL DEFAULT 0,
  "CouponId" int NOT NULL DEFAULT 0,
  "GetTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "ValidTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "IsRelation" int NOT NULL DEFAULT 0,
  "IsUsed" int NOT NULL DEFAULT 0,
  "PrintSum" int NOT NULL DEFAULT 0,
  "Instroduce" nvarchar,
  "GroupId" int NOT NULL DEFAULT 0,
  "PrivilegeId" int NOT NULL DEFAULT 0,
  "IsLimit" int NOT NULL DEFAULT 0,
  "CouponNo" nvarchar,
  "ValidDay" int NOT NULL DEFAULT 0,
  "ActivityId" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_userprofit" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "UerId" int NOT NULL DEFAULT 0,
  "WordId" int NOT NULL DEFAULT 0,
  "DoBalance" decimal(18,2) NOT NULL DEFAULT 0,
  "StartBalance" decimal(18,2) NOT NULL DEFAULT 0,
  "EndBalance" decimal(18,2) NOT NULL DEFAULT 0,
  "Introduce" nvarchar,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "PressId" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_userrecharge" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Rechargebalance" decimal(18,2) NOT NULL DEFAULT 0,
  "GiveSum" int NOT NULL DEFAULT 0,
  "Sort" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_userwithdraw" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "UerId" int NOT NULL DEFAULT 0,
  "DoBalance" decimal(18,2) NOT NULL DEFAULT 0,
  "Poundage" decimal(18,2) NOT NULL DEFAULT 0,
  "ArrivalBalance" decimal(18,2) NOT NULL DEFAULT 0,
  "StartBalance" decimal(18,2) NOT NULL DEFAULT 0,
  "EndBalance" decimal(18,2) NOT NULL DEFAULT 0,
  "Flag" int NOT NULL DEFAULT 0,
  "Introduce" nvarchar,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "DoTime" datetime,
  "OrderNo" nvarchar
);

CREATE TABLE "web_userwordbuy" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "UerId" int NOT NULL DEFAULT 0,
  "WordId" int NOT NULL DEFAULT 0,
  "BuyType" int NOT NULL DEFAULT 0,
  "BugTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "Flag" int NOT NULL DEFAULT 0,
  "PayTime" datetime,
  "Price" decimal(18,2) NOT NULL DEFAULT 0,
  "PressId" int NOT NULL DEFAULT 0,
  "FenxiaoId" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_userwxorder" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "OrderNo" nvarchar,
  "UerId" int NOT NULL DEFAULT 0,
  "Balance" decimal(18,2) NOT NULL DEFAULT 0,
  "OrderType" int NOT NULL DEFAULT 0,
  "Instroduce" nvarchar,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "OrderFlag" int NOT NULL DEFAULT 0,
  "DoTime" datetime,
  "PrintOrderId" int,
  "CourseId" int,
  "IsCoupon" int,
  "WordId" int,
  "CodeId" int,
  "ChapterId" int,
  "PressId" int NOT NULL DEFAULT 0,
  "Fromid" int NOT NULL DEFAULT 0,
  "Entranceid" int NOT NULL DEFAULT 0
);

CREATE TABLE "web__userprintorderdetial" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "OrderId" int NOT NULL DEFAULT 0,
  "Md5No" nvarchar,
  "WordId" int NOT NULL DEFAULT 0,
  "FilesUrl" nvarchar,
  "FilesMd5" nvarchar,
  "PrinterOrderNo" nvarchar,
  "PrintPage" int,
  "PrintSum" int NOT NULL DEFAULT 0,
  "PrintPrice" decimal(18,2) NOT NULL DEFAULT 0,
  "PrintState" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_userprintorder" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "UerId" int NOT NULL DEFAULT 0,
  "PrinterNo" nvarchar,
  "PrinterName" nvarchar,
  "Lng" nvarchar,
  "Lat" nvarchar,
  "PrintPlaceId" nvarchar,
  "PrintPlaceName" nvarchar,
  "CouponId" int NOT NULL DEFAULT 0,
  "WordPrice" decimal(18,2) NOT NULL DEFAULT 0,
  "PrintPrice" decimal(18,2) NOT NULL DEFAULT 0,
  "PrintSetting" int NOT NULL DEFAULT 0,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "OrderNo" nvarchar,
  "PorP" int NOT NULL DEFAULT 0,
  "PrintPlaceAddress" nvarchar,
  "PayFlag" int NOT NULL DEFAULT 0,
  "tongdao" int NOT NULL DEFAULT 0,
  "pageType" nvarchar,
  "colour" nvarchar,
  "duplex" nvarchar,
  "direction" nvarchar,
  "multi" int NOT NULL DEFAULT 0,
  "price" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_userprinters" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "UerId" int NOT NULL DEFAULT 0,
  "Sort" int NOT NULL DEFAULT 0,
  "PrinterNo" nvarchar,
  "PrinterName" nvarchar,
  "Lng" nvarchar,
  "Lat" nvarchar,
  "PrintPlaceId" nvarchar,
  "PrintPlaceName" nvarchar,
  "PrintPlaceAddress" nvarchar
);

CREATE TABLE "wky_facebook" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "HelpType" int NOT NULL DEFAULT 0,
  "UserId" int NOT NULL DEFAULT 0,
  "PrinterNo" nvarchar,
  "Describe" nvarchar,
  "Pictures" nvarchar,
  "ContactWay" nvarchar,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "State" int NOT NULL DEFAULT 0
);

CREATE TABLE "wky_file" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "UserId" int NOT NULL DEFAULT 0,
  "FileName" nvarchar,
  "FileUrl" nvarchar,
  "FileType" int NOT NULL DEFAULT 0,
  "FileClass" int NOT NULL DEFAULT 0,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime'))
);

CREATE TABLE "wky_help" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "HelpType" int NOT NULL DEFAULT 0,
  "Title" nvarchar,
  "HContent" nvarchar,
  "Sort" int NOT NULL DEFAULT 0
);

CREATE TABLE "wky_menu" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Name" nvarchar,
  "Describe" nvarchar,
  "Picture" nvarchar,
  "Linker" nvarchar,
  "Color" nvarchar,
  "Sort" int NOT NULL DEFAULT 0,
  "Color1" nvarchar,
  "Color2" nvarchar,
  "Zhiling" nvarchar,
  "IsAd" int NOT NULL DEFAULT 0
);

CREATE TABLE "wky_message" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "UserId" int NOT NULL DEFAULT 0,
  "Title" nvarchar,
  "MContent" nvarchar,
  "SendTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "IsRead" int NOT NULL DEFAULT 0
);

CREATE TABLE "wky_order" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "UserId" int NOT NULL DEFAULT 0,
  "OrderNo" nvarchar,
  "XmOrderNo" nvarchar,
  "PrinterNo" nvarchar,
  "PrinterName" nvarchar,
  "Lng" nvarchar,
  "Lat" nvarchar,
  "PrintPlaceId" nvarchar,
  "PrintPlaceName" nvarchar,
  "PrintPlaceAddress" nvarchar,
  "PrintSum" int NOT NULL DEFAULT 0,
  "PrintPrice" decimal(18,2) NOT NULL DEFAULT 0,
  "PrintMoney" decimal(18,2) NOT NULL DEFAULT 0,
  "PrintSetting" int NOT NULL DEFAULT 0,
  "PrintStartPage" int NOT NULL DEFAULT 0,
  "PrintEndPage" int NOT NULL DEFAULT 0,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "FileName" nvarchar,
  "FileUrl" nvarchar,
  "FileType" int,
  "PayState" int NOT NULL DEFAULT 0,
  "PayTime" datetime,
  "PrintState" int NOT NULL DEFAULT 0,
  "PrintTime" datetime,
  "FilesMd5" nvarchar,
  "Md5No" nvarchar,
  "SuccessPaperCount" nvarchar,
  "TypeFileId" nvarchar,
  "PrintPinYe" int NOT NULL DEFAULT 0,
  "PrinterPapers" int NOT NULL DEFAULT 0,
  "Set_PageSize" nvarchar,
  "Set_PrintColor" nvarchar,
  "Set_Duplex" nvarchar,
  "Set_Direction" nvarchar,
  "Set_Multi" int NOT NULL DEFAULT 0
);

CREATE TABLE "wky_scanfile" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "UserId" int NOT NULL DEFAULT 0,
  "ScanType" int NOT NULL DEFAULT 0,
  "PrinterNo" nvarchar,
  "OrderNo" nvarchar,
  "FileName" nvarchar,
  "FilesUrl" nvarchar,
  "MD5" nvarchar,
  "ScanId" nvarchar,
  "ScanState" int NOT NULL DEFAULT 0,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime'))
);

CREATE TABLE "web_coursecode" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "CourseId" int NOT NULL DEFAULT 0,
  "Code" nvarchar,
  "CreatTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "UseTime" datetime,
  "IsUsed" int NOT NULL DEFAULT 0,
  "UserId" int NOT NULL DEFAULT 0,
  "ChapterId" int NOT NULL DEFAULT 0
);

CREATE TABLE "x_syvenia_printers" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Ayid" int NOT NULL DEFAULT 0,
  "Mac" nvarchar,
  "Logo" nvarchar,
  "Name" nvarchar,
  "CreatTime" nvarchar,
  "Price" int NOT NULL DEFAULT 0,
  "Address" nvarchar,
  "PublicUse" int NOT NULL DEFAULT 0,
  "Point" nvarchar,
  "Tel" nvarchar,
  "Level" int NOT NULL DEFAULT 0,
  "Notes" nvarchar,
  "Enabled" int NOT NULL DEFAULT 0,
  "WireOpenid" nvarchar,
  "Percentage" int NOT NULL DEFAULT 0,
  "WiredealerOpenid" nvarchar,
  "DealerPercentage" int NOT NULL DEFAULT 0,
  "PrinterServer" nvarchar,
  "PrinterPortNumber" int NOT NULL DEFAULT 0,
  "Connection" nvarchar,
  "Modelid" int NOT NULL DEFAULT 0,
  "SyncCups" int,
  "UpdateTime" datetime,
  "PrintShopId" int NOT NULL DEFAULT 0,
  "OnlyBlackPrint" int NOT NULL DEFAULT 0
);

CREATE TABLE "press_user" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "UserName" nvarchar,
  "UserPwd" nvarchar,
  "Flag" int NOT NULL DEFAULT 0,
  "Name" nvarchar,
  "NameAbb" nvarchar,
  "Appid" nvarchar,
  "Appserct" nvarchar,
  "Apptoken" nvarchar,
  "Appaeskey" nvarchar,
  "Payid" nvarchar,
  "Paykey" nvarchar,
  "CreatTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "ShareRate" int NOT NULL DEFAULT 0,
  "SharePutRate" int NOT NULL DEFAULT 0,
  "PutRate" int NOT NULL DEFAULT 0,
  "PutName" nvarchar,
  "PutOpenid" nvarchar,
  "IsNav" int NOT NULL DEFAULT 0,
  "Tgqrcode" nvarchar,
  "Tgcode" nvarchar,
  "IsTui" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_word" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "ClassId" int NOT NULL DEFAULT 0,
  "StyleId" int NOT NULL DEFAULT 0,
  "UserId" int,
  "Flag" int NOT NULL DEFAULT 0,
  "Reject" nvarchar,
  "Name" nvarchar,
  "Remark" nvarchar,
  "Image" nvarchar,
  "Music" nvarchar,
  "Price" decimal(18,2) NOT NULL DEFAULT 0,
  "Diff" nvarchar,
  "Rarity" nvarchar,
  "Tag" nvarchar,
  "Introduce" nvarchar,
  "FileName" nvarchar,
  "FileUrl" nvarchar,
  "LookSum" int NOT NULL DEFAULT 0,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "Pages" int NOT NULL DEFAULT 0,
  "AlbumId" int,
  "Image1" nvarchar,
  "Image2" nvarchar,
  "BelongId" int NOT NULL DEFAULT 0,
  "IsShare" int NOT NULL DEFAULT 0,
  "CreatId" int NOT NULL DEFAULT 0,
  "FromId" int NOT NULL DEFAULT 0,
  "SchoolId" int NOT NULL DEFAULT 0,
  "CollegeId" int NOT NULL DEFAULT 0,
  "ProfessionId" int NOT NULL DEFAULT 0,
  "SubjectId" int NOT NULL DEFAULT 0,
  "SubjectClassId" int NOT NULL DEFAULT 0,
  "feat_a" int NOT NULL DEFAULT 0,
  "feat_b" int NOT NULL DEFAULT 0,
  "feat_c" int NOT NULL DEFAULT 0,
  "oldPrice" decimal(18,2) NOT NULL DEFAULT 0,
  "zanNum" int NOT NULL DEFAULT 0,
  "shareNum" int NOT NULL DEFAULT 0,
  "feat_d" int NOT NULL DEFAULT 0,
  "feat_e" int NOT NULL DEFAULT 0,
  "downVoucher" int NOT NULL DEFAULT 0,
  "payType" int NOT NULL DEFAULT 0,
  "fileSize" nvarchar,
  "isFreePrint" int NOT NULL DEFAULT 0,
  "Content" nvarchar,
  "Views" int NOT NULL DEFAULT 0,
  "CreatOption" nvarchar,
  "CreatTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "UpdatTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "IsMsg" int NOT NULL DEFAULT 0,
  "Images" nvarchar
);

CREATE TABLE "web__useraddress" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "UerId" int NOT NULL DEFAULT 0,
  "Name" nvarchar,
  "Phone" nvarchar,
  "Sheng" nvarchar,
  "Shi" nvarchar,
  "Xian" nvarchar,
  "Address" nvarchar,
  "Isone" int NOT NULL DEFAULT 0
);

CREATE TABLE "press_putmoney" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "PressId" int NOT NULL DEFAULT 0,
  "DoBalance" decimal(18,2) NOT NULL DEFAULT 0,
  "PutRate" int NOT NULL DEFAULT 0,
  "Poundage" decimal(18,2) NOT NULL DEFAULT 0,
  "ArrivalBalance" decimal(18,2) NOT NULL DEFAULT 0,
  "Flag" int NOT NULL DEFAULT 0,
  "Introduce" nvarchar,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "DoTime" datetime,
  "OrderNo" nvarchar
);

CREATE TABLE "press_shareputmoney" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "PressId" int NOT NULL DEFAULT 0,
  "DoBalance" decimal(18,2) NOT NULL DEFAULT 0,
  "PutRate" int NOT NULL DEFAULT 0,
  "Poundage" decimal(18,2) NOT NULL DEFAULT 0,
  "ArrivalBalance" decimal(18,2) NOT NULL DEFAULT 0,
  "Flag" int NOT NULL DEFAULT 0,
  "Introduce" nvarchar,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "DoTime" datetime,
  "OrderNo" nvarchar
);

CREATE TABLE "x_ordertip" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "PrintShopId" int NOT NULL DEFAULT 0,
  "OrderNo" nvarchar,
  "PrinterName" nvarchar,
  "Pages" int NOT NULL DEFAULT 0,
  "DoBalance" decimal(18,2) NOT NULL DEFAULT 0,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "Flag" int NOT NULL DEFAULT 0
);

CREATE TABLE "x_printmoney" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "PrintShopId" int NOT NULL DEFAULT 0,
  "OrderNo" nvarchar,
  "DoBalance" decimal(18,2) NOT NULL DEFAULT 0,
  "Introduce" nvarchar,
  "Flag" int NOT NULL DEFAULT 0,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "DoTime" datetime
);

CREATE TABLE "x_printorder" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "PrintShopId" int NOT NULL DEFAULT 0,
  "FromId" int NOT NULL DEFAULT 0,
  "PrinterId" int NOT NULL DEFAULT 0,
  "PrinterNo" nvarchar,
  "PrinterName" nvarchar,
  "Pages" int NOT NULL DEFAULT 0,
  "UnitPrice" decimal(18,2) NOT NULL DEFAULT 0,
  "TotalPrice" decimal(18,2) NOT NULL DEFAULT 0,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "OrderNo" nvarchar,
  "Pmid" int NOT NULL DEFAULT 0
);

CREATE TABLE "x_printshop" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "UserName" nvarchar,
  "UserPwd" nvarchar,
  "Flag" int NOT NULL DEFAULT 0,
  "Name" nvarchar,
  "NameAbb" nvarchar,
  "ShopPhone" nvarchar,
  "ShopAddress" nvarchar,
  "ShopPerson" nvarchar,
  "PersonPhone" nvarchar,
  "WxName" nvarchar,
  "WxOpenid" nvarchar,
  "CreatTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "Istip" int NOT NULL DEFAULT 0,
  "WxAppName" nvarchar,
  "WxAppid" nvarchar,
  "WxAppsecret" nvarchar,
  "WxQrCode" nvarchar
);

CREATE TABLE "press_menu" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "PressId" int NOT NULL DEFAULT 0,
  "Name" nvarchar,
  "Pic" nvarchar,
  "Sort" int NOT NULL DEFAULT 0,
  "Url" nvarchar,
  "Flag" int NOT NULL DEFAULT 0,
  "Bohui" nvarchar
);

CREATE TABLE "web_printlog" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "OrderNo" nvarchar,
  "OrderId" int NOT NULL DEFAULT 0,
  "FilePath" nvarchar,
  "JobId" nvarchar,
  "Pages" int NOT NULL DEFAULT 0,
  "Json" nvarchar,
  "CreatTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime'))
);

CREATE TABLE "x_printprice" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "PrintId" int NOT NULL DEFAULT 0,
  "PageSize" nvarchar,
  "PrintColor" nvarchar,
  "Duplex" nvarchar,
  "Price" int NOT NULL DEFAULT 0,
  "Flag" int NOT NULL DEFAULT 0,
  "PrintShopId" int NOT NULL DEFAULT 0,
  "PagesA" int NOT NULL DEFAULT 0,
  "PriceA" int NOT NULL DEFAULT 0,
  "PagesB" int NOT NULL DEFAULT 0,
  "PriceB" int NOT NULL DEFAULT 0,
  "PagesC" int NOT NULL DEFAULT 0,
  "PriceC" int NOT NULL DEFAULT 0
);

CREATE TABLE "stu_college" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "SchoolId" int NOT NULL DEFAULT 0,
  "Name" nvarchar,
  "AllName" nvarchar,
  "Logo" nvarchar,
  "Image" nvarchar,
  "Sort" int NOT NULL DEFAULT 0,
  "HeaderName" nvarchar,
  "HeaderPhone" nvarchar,
  "HeaderCard" nvarchar,
  "HeaderCardImageA" nvarchar,
  "HeaderCardImageB" nvarchar,
  "HeaderAddress" nvarchar,
  "HeaderChatName" nvarchar,
  "HeaderOpenId" nvarchar,
  "UserName" nvarchar,
  "UserPassWord" nvarchar,
  "UserSafeWord" nvarchar,
  "WxName" nvarchar,
  "WxLogo" nvarchar,
  "WxQrCode" nvarchar,
  "WxAppId" nvarchar,
  "WxAppSecret" nvarchar,
  "WxMerchantNo" nvarchar,
  "WxMerchantKey" nvarchar,
  "WxMerChantCert" nvarchar
);

CREATE TABLE "stu_profession" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "SchoolId" int NOT NULL DEFAULT 0,
  "CollegeId" int NOT NULL DEFAULT 0,
  "Name" nvarchar,
  "AllName" nvarchar,
  "Logo" nvarchar,
  "Image" nvarchar,
  "Sort" int NOT NULL DEFAULT 0,
  "HeaderName" nvarchar,
  "HeaderPhone" nvarchar,
  "HeaderCard" nvarchar,
  "HeaderCardImageA" nvarchar,
  "HeaderCardImageB" nvarchar,
  "HeaderAddress" nvarchar,
  "HeaderChatName" nvarchar,
  "HeaderOpenId" nvarchar,
  "UserName" nvarchar,
  "UserPassWord" nvarchar,
  "UserSafeWord" nvarchar,
  "WxName" nvarchar,
  "WxLogo" nvarchar,
  "WxQrCode" nvarchar,
  "WxAppId" nvarchar,
  "WxAppSecret" nvarchar,
  "WxMerchantNo" nvarchar,
  "WxMerchantKey" nvarchar,
  "WxMerChantCert" nvarchar
);

CREATE TABLE "stu_school" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Name" nvarchar,
  "AllName" nvarchar,
  "Logo" nvarchar,
  "Image" nvarchar,
  "Sort" int NOT NULL DEFAULT 0,
  "HeaderName" nvarchar,
  "HeaderPhone" nvarchar,
  "HeaderCard" nvarchar,
  "HeaderCardImageA" nvarchar,
  "HeaderCardImageB" nvarchar,
  "HeaderAddress" nvarchar,
  "HeaderChatName" nvarchar,
  "HeaderOpenId" nvarchar,
  "UserName" nvarchar,
  "UserPassWord" nvarchar,
  "UserSafeWord" nvarchar,
  "WxName" nvarchar,
  "WxLogo" nvarchar,
  "WxQrCode" nvarchar,
  "WxAppId" nvarchar,
  "WxAppSecret" nvarchar,
  "WxMerchantNo" nvarchar,
  "WxMerchantKey" nvarchar,
  "WxMerChantCert" nvarchar,
  "areaId" int NOT NULL DEFAULT 0,
  "IsShow" int NOT NULL DEFAULT 0
);

CREATE TABLE "stu_subject" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "SchoolId" int NOT NULL DEFAULT 0,
  "CollegeId" int NOT NULL DEFAULT 0,
  "ProfessionId" int NOT NULL DEFAULT 0,
  "Name" nvarchar,
  "AllName" nvarchar,
  "Logo" nvarchar,
  "Image" nvarchar,
  "Sort" int NOT NULL DEFAULT 0
);

CREATE TABLE "stu_subject_class" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "SchoolId" int NOT NULL DEFAULT 0,
  "CollegeId" int NOT NULL DEFAULT 0,
  "ProfessionId" int NOT NULL DEFAULT 0,
  "SubjectId" int NOT NULL DEFAULT 0,
  "Name" nvarchar,
  "AllName" nvarchar,
  "Logo" nvarchar,
  "Image" nvarchar,
  "Sort" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_coupongroupshop" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "GroupId" int NOT NULL DEFAULT 0,
  "ShopId" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_coupontype" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "type" int NOT NULL DEFAULT 0,
  "name" nvarchar,
  "code" nvarchar,
  "validday" int NOT NULL DEFAULT 0,
  "pagers" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_usercouponshop" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "UserCouponId" int NOT NULL DEFAULT 0,
  "ShopId" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_usersharedshop" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "ShopId" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_wxmenu" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "FatherId" int NOT NULL DEFAULT 0,
  "Name" nvarchar,
  "Type" nvarchar,
  "KeyOrUrl" nvarchar,
  "MediaId" nvarchar,
  "Appid" nvarchar,
  "Pagepath" nvarchar,
  "Sort" int NOT NULL DEFAULT 0
);

CREATE TABLE "y_order" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "UserId" int NOT NULL DEFAULT 0,
  "OrderNo" nvarchar,
  "PrintNo" nvarchar,
  "CouponId" int NOT NULL DEFAULT 0,
  "BlackPrintPages" int NOT NULL DEFAULT 0,
  "BlackOfferPages" int NOT NULL DEFAULT 0,
  "ColorPrintPages" int NOT NULL DEFAULT 0,
  "BlackPrice" int NOT NULL DEFAULT 0,
  "ColorPrice" int NOT NULL DEFAULT 0,
  "Money" int NOT NULL DEFAULT 0,
  "CreatTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "OrderFlag" int NOT NULL DEFAULT 0,
  "UpdateTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "Entranceid" int NOT NULL DEFAULT 0
);

CREATE TABLE "y_orderinfo" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "OrderId" int NOT NULL DEFAULT 0,
  "OrderInfoNo" nvarchar,
  "FileType" nvarchar,
  "FilePath" nvarchar,
  "PdfFilePath" nvarchar,
  "UploadTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "PrintStartPage" int NOT NULL DEFAULT 0,
  "PrintEndPage" int NOT NULL DEFAULT 0,
  "PrintCopies" int NOT NULL DEFAULT 0,
  "PagerType" nvarchar,
  "PagerColor" nvarchar,
  "PagerDuplex" nvarchar,
  "PagerDirection" nvarchar,
  "PagerMulti" int NOT NULL DEFAULT 0,
  "JobFlag" int NOT NULL DEFAULT 0,
  "BackPages" int NOT NULL DEFAULT 0,
  "JobCreatTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "Price" int NOT NULL DEFAULT 0,
  "Money" int NOT NULL DEFAULT 0,
  "Pages" int NOT NULL DEFAULT 0,
  "FileName" nvarchar,
  "JobNo" nvarchar,
  "AllPage" int NOT NULL DEFAULT 0,
  "AdPdfFilePath" nvarchar
);

CREATE TABLE "z_printorderstatistics" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Type" int NOT NULL DEFAULT 0,
  "AddTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "ShopId" int NOT NULL DEFAULT 0,
  "ShopName" nvarchar,
  "PrinterId" int NOT NULL DEFAULT 0,
  "PrinterName" nvarchar,
  "PrinterMac" nvarchar,
  "FileName" nvarchar,
  "FilePages" int NOT NULL DEFAULT 0,
  "Price" decimal(18,2) NOT NULL DEFAULT 0,
  "Money" decimal(18,2) NOT NULL DEFAULT 0,
  "TrueMoney" decimal(18,2) NOT NULL DEFAULT 0,
  "UserId" int NOT NULL DEFAULT 0,
  "UserName" nvarchar,
  "OpenId" nvarchar,
  "OrderId" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_wxreply" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "KeyWord" nvarchar,
  "TypeReply" int NOT NULL DEFAULT 0,
  "Title" nvarchar,
  "Context" nvarchar,
  "ImgUrl" nvarchar,
  "LinkUrl" nvarchar,
  "IsUsed" int NOT NULL DEFAULT 0
);

CREATE TABLE "z_appentrance" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Name" nvarchar,
  "Code" nvarchar
);

CREATE TABLE "stu_schoolarea" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Name" nvarchar,
  "AllName" nvarchar,
  "Logo" nvarchar,
  "Image" nvarchar,
  "Sort" int NOT NULL DEFAULT 0,
  "HeaderName" nvarchar,
  "HeaderPhone" nvarchar,
  "HeaderCard" nvarchar,
  "HeaderCardImageA" nvarchar,
  "HeaderCardImageB" nvarchar,
  "HeaderAddress" nvarchar,
  "HeaderChatName" nvarchar,
  "HeaderOpenId" nvarchar,
  "UserName" nvarchar,
  "UserPassWord" nvarchar,
  "UserSafeWord" nvarchar,
  "WxName" nvarchar,
  "WxLogo" nvarchar,
  "WxQrCode" nvarchar,
  "WxAppId" nvarchar,
  "WxAppSecret" nvarchar,
  "WxMerchantNo" nvarchar,
  "WxMerchantKey" nvarchar,
  "WxMerChantCert" nvarchar
);

CREATE TABLE "web_coursegroup" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Name" nvarchar,
  "AllName" nvarchar,
  "Logo" nvarchar,
  "Image" nvarchar,
  "Sort" int NOT NULL DEFAULT 0,
  "GroupName" nvarchar,
  "Summary" nvarchar,
  "FengMian" nvarchar,
  "Price" decimal(18,2) NOT NULL DEFAULT 0,
  "OrganId" int NOT NULL DEFAULT 0,
  "PressId" int NOT NULL DEFAULT 0,
  "State" int NOT NULL DEFAULT 0,
  "CreateTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime'))
);

CREATE TABLE "web_feat_a" (
  "id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "name" nvarchar,
  "logo" nvarchar,
  "banner" nvarchar,
  "sort" int NOT NULL DEFAULT 0,
  "isHaveSchool" int NOT NULL DEFAULT 0,
  "isShowMenu" int NOT NULL DEFAULT 0,
  "isShowProfession" int NOT NULL DEFAULT 0,
  "code" nvarchar,
  "isFreeDown" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_feat_b" (
  "id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "fatherId" int NOT NULL DEFAULT 0,
  "name" nvarchar,
  "logo" nvarchar,
  "banner" nvarchar,
  "template" int NOT NULL DEFAULT 0,
  "isHave" int NOT NULL DEFAULT 0,
  "sort" int NOT NULL DEFAULT 0,
  "lookType" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_feat_c" (
  "id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "fatherId" int NOT NULL DEFAULT 0,
  "name" nvarchar,
  "logo" nvarchar,
  "banner" nvarchar,
  "sort" int NOT NULL DEFAULT 0,
  "template" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_feat_d" (
  "id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "fatherId" int NOT NULL DEFAULT 0,
  "name" nvarchar,
  "logo" nvarchar,
  "banner" nvarchar,
  "sort" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_feat_e" (
  "id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "fatherId" int NOT NULL DEFAULT 0,
  "name" nvarchar,
  "logo" nvarchar,
  "banner" nvarchar,
  "sort" int NOT NULL DEFAULT 0
);

CREATE TABLE "s_order" (
  "id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "userId" int NOT NULL DEFAULT 0,
  "orderNo" nvarchar,
  "money" decimal(18,2) NOT NULL DEFAULT 0,
  "time" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "payState" int NOT NULL DEFAULT 0,
  "payTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime'))
);

CREATE TABLE "s_orderinfo" (
  "id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "orderId" int NOT NULL DEFAULT 0,
  "projectId" int NOT NULL DEFAULT 0,
  "price" decimal(18,2) NOT NULL DEFAULT 0,
  "copies" int NOT NULL DEFAULT 0,
  "money" decimal(18,2) NOT NULL DEFAULT 0
);

CREATE TABLE "s_project" (
  "id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "name" nvarchar,
  "banner" nvarchar,
  "oldPrice" decimal(18,2) NOT NULL DEFAULT 0,
  "price" decimal(18,2) NOT NULL DEFAULT 0,
  "con" nvarchar,
  "type" int NOT NULL DEFAULT 0,
  "schoolId" int NOT NULL DEFAULT 0,
  "collegeId" int NOT NULL DEFAULT 0,
  "professionId" int NOT NULL DEFAULT 0,
  "sort" int NOT NULL DEFAULT 0,
  "filePath" nvarchar,
  "pages" int NOT NULL DEFAULT 0,
  "word" nvarchar,
  "lookNum" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_con_collect" (
  "id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "userId" int NOT NULL DEFAULT 0,
  "type" int NOT NULL DEFAULT 0,
  "class" int NOT NULL DEFAULT 0,
  "conId" int NOT NULL DEFAULT 0,
  "time" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime'))
);

CREATE TABLE "web_user_downVouchers" (
  "id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "userId" int NOT NULL DEFAULT 0,
  "voucher" int NOT NULL DEFAULT 0,
  "change" int NOT NULL DEFAULT 0,
  "con" nvarchar,
  "time" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime'))
);

CREATE TABLE "web_user_integrals" (
  "id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "userId" int NOT NULL DEFAULT 0,
  "integral" int NOT NULL DEFAULT 0,
  "change" int NOT NULL DEFAULT 0,
  "con" nvarchar,
  "time" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime'))
);

CREATE TABLE "web_word_down" (
  "id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "userId" int NOT NULL DEFAULT 0,
  "wordId" int NOT NULL DEFAULT 0,
  "time" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime'))
);

CREATE TABLE "s_printorder" (
  "id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "userId" int NOT NULL DEFAULT 0,
  "orderNo" nvarchar,
  "mac" nvarchar,
  "serverId" int NOT NULL DEFAULT 0,
  "startPage" int NOT NULL DEFAULT 0,
  "endPage" int NOT NULL DEFAULT 0,
  "copies" int NOT NULL DEFAULT 0,
  "pageType" nvarchar,
  "colour" nvarchar,
  "duplex" nvarchar,
  "direction" nvarchar,
  "multi" int NOT NULL DEFAULT 0,
  "allPages" int NOT NULL DEFAULT 0,
  "price" int NOT NULL DEFAULT 0,
  "money" int NOT NULL DEFAULT 0,
  "time" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "payState" int NOT NULL DEFAULT 0,
  "payTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "printJobId" nvarchar,
  "backPages" int NOT NULL DEFAULT 0,
  "tongdao" int NOT NULL DEFAULT 0
);

CREATE TABLE "web_course_talk" (
  "id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "courseId" int NOT NULL DEFAULT 0,
  "userId" int NOT NULL DEFAULT 0,
  "score" int NOT NULL DEFAULT 0,
  "appraisal" nvarchar,
  "ispass" int NOT NULL DEFAULT 0,
  "time" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "Title" nvarchar,
  "FengMian" nvarchar,
  "Summary" nvarchar,
  "SourceFile" nvarchar,
  "SourceFile_All" nvarchar,
  "ShowPrice" decimal(18,2) NOT NULL DEFAULT 0,
  "IsForce" int NOT NULL DEFAULT 0,
  "ChapterId" int NOT NULL DEFAULT 0,
  "GroupId" int NOT NULL DEFAULT 0,
  "State" int NOT NULL DEFAULT 0,
  "OrganId" int NOT NULL DEFAULT 0,
  "CreateTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime'))
);

CREATE TABLE "web_user_buyvip" (
  "id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "userId" int NOT NULL DEFAULT 0,
  "money" int NOT NULL DEFAULT 0,
  "schoolId" int NOT NULL DEFAULT 0,
  "collegeId" int NOT NULL DEFAULT 0,
  "professionId" int NOT NULL DEFAULT 0,
  "startTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "endTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "creatTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "payState" int NOT NULL DEFAULT 0,
  "payTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "orderNo" nvarchar
);

CREATE TABLE "web_word_freeprint" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "UserId" int NOT NULL DEFAULT 0,
  "WordId" int NOT NULL DEFAULT 0,
  "PrintingId" int NOT NULL DEFAULT 0,
  "PrintId" int NOT NULL DEFAULT 0,
  "Num" int NOT NULL DEFAULT 0,
  "PageType" nvarchar,
  "PrintColor" nvarchar,
  "Duplex" nvarchar,
  "Direction" nvarchar,
  "Multi" int NOT NULL DEFAULT 0,
  "PrintTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime'))
);

CREATE TABLE "web_usershareword" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "UserId" int NOT NULL DEFAULT 0,
  "WordId" int NOT NULL DEFAULT 0,
  "FromUserId" int NOT NULL DEFAULT 0,
  "ExpireTime" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime'))
);

CREATE TABLE "z_data_paperword" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Name" nvarchar,
  "Phone" nvarchar,
  "ZhuanYe" nvarchar,
  "NianJi" nvarchar,
  "XueXiao" nvarchar,
  "Time" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
  "OpenId" nvarchar,
  "UnionId" nvarchar
);

-- Seed (only rows a job cannot start without, each with a comment naming the job)
-- Permissions (every Manager page and action): the permission categories, one per
-- Manager controller, and entries: a p_url row for every action that calls PubVar.AdminViewLogin
-- (ToolCommand.ValidataRoot: the request path contains p_url; the list pages are top level, their
-- other pages and actions are children) and a p_zhixing row for every action that calls
-- PubVar.AdminActionLogin (ValidataRootCommand: the request path equals p_zhixing).
INSERT INTO "permissiontype" ("pt_id", "pt_name", "pt_img", "sort") VALUES
  (1, '系统管理', '', 180),
  (2, '数据统计', '', 170),
  (3, '小程序入口', '', 160),
  (4, '用户资料', '', 150),
  (5, '订单管理', '', 140),
  (6, '用户管理', '', 130),
  (7, '优惠券', '', 120),
  (8, '共享管理', '', 110),
  (9, '文档管理', '', 100),
  (10, '文档分类', '', 90),
  (11, '课程管理', '', 80),
  (12, '考研资料', '', 70),
  (13, '快印', '', 60),
  (14, '打印机', '', 50),
  (15, '公众号', '', 40);
INSERT INTO "permissioninfo" ("p_id", "p_name", "p_url", "p_ptid", "p_pid", "p_level", "p_zhixing", "sort") VALUES
  -- Admin
  (1, 'PermissionTypeList', '/Manager/Admin/PermissionTypeList', 1, 0, 0, '', 400),
  (2, 'PermissionInfoList', '/Manager/Admin/PermissionInfoList', 1, 0, 0, '', 399),
  (3, 'AdminInfoList', '/Manager/Admin/AdminInfoList', 1, 0, 0, '', 398),
  (4, 'PressList', '/Manager/Admin/PressList', 1, 0, 0, '', 397),
  (5, 'PrintShopList', '/Manager/Admin/PrintShopList', 1, 0, 0, '', 396),
  (6, 'Setting', '/Manager/Admin/Setting', 1, 0, 0, '', 395),
  (7, 'DetialsSetting', '/Manager/Admin/DetialsSetting', 1, 0, 0, '', 394),
  (8, 'FlashList', '/Manager/Admin/FlashList', 1, 0, 0, '', 393),
  (9, 'SchoolArea', '/Manager/Admin/SchoolArea', 1, 0, 0, '', 392),
  (10, 'OldWordDeal', '/Manager/Admin/OldWordDeal', 1, 0, 0, '', 391),
  (11, 'MenuList', '/Manager/Admin/MenuList', 1, 0, 0, '', 390),
  (12, 'Index', '/Manager/Admin/Index', 1, 1, 1, '', 389),
  (13, 'Main', '/Manager/Admin/Main', 1, 11, 1, '', 388),
  (14, 'PermissionTypeAdd', '/Manager/Admin/PermissionTypeAdd', 1, 1, 1, '', 387),
  (15, 'PermissionTypeUpdate', '/Manager/Admin/PermissionTypeUpdate', 1, 1, 1, '', 386),
  (16, 'permission_type_add', '', 1, 1, 1, '/Manager/Admin/permission_type_add', 385),
  (17, 'permission_type_update', '', 1, 1, 1, '/Manager/Admin/permission_type_update', 384),
  (18, 'permission_type_del', '', 1, 1, 1, '/Manager/Admin/permission_type_del', 383),
  (19, 'PermissionInfoAdd', '/Manager/Admin/PermissionInfoAdd', 1, 2, 1, '', 382),
  (20, 'PermissionInfoUpdate', '/Manager/Admin/PermissionInfoUpdate', 1, 2, 1, '', 381),
  (21, 'permission_info_add', '', 1, 2, 1, '/Manager/Admin/permission_info_add', 380),
  (22, 'permission_info_update', '', 1, 2, 1, '/Manager/Admin/permission_info_update', 379),
  (23, 'permission_info_del', '', 1, 2, 1, '/Manager/Admin/permission_info_del', 378),
  (24, 'AdminInfoAdd', '/Manager/Admin/AdminInfoAdd', 1, 3, 1, '', 377),
  (25, 'AdminInfoUpdate', '/Manager/Admin/AdminInfoUpdate', 1, 3, 1, '', 376),
  (26, 'AdminPwdUpdate', '/Manager/Admin/AdminPwdUpdate', 1, 3, 1, '', 375),
  (27, 'admin_info_add', '', 1, 3, 1, '/Manager/Admin/admin_info_add', 374),
  (28, 'admin_info_update', '', 1, 3, 1, '/Manager/Admin/admin_info_update', 373),
  (29, 'admin_info_del', '', 1, 3, 1, '/Manager/Admin/admin_info_del', 372),
  (30, 'admin_info_qiyong', '', 1, 3, 1, '/Manager/Admin/admin_info_qiyong', 371),
  (31, 'admin_info_updateadminpwd', '', 1, 3, 1, '/Manager/Admin/admin_info_updateadminpwd', 370),
  (32, 'PressInfo', '/Manager/Admin/PressInfo', 1, 4, 1, '', 369),
  (33, 'Press_del', '', 1, 4, 1, '/Manager/Admin/Press_del', 368),
  (34, 'Press_qiyong', '', 1, 4, 1, '/Manager/Admin/Press_qiyong', 367),
  (35, 'Press_qrcode', '', 1, 4, 1, '/Manager/Admin/Press_qrcode', 366),
  (36, 'Press_repwd', '', 1, 4, 1, '/Manager/Admin/Press_repwd', 365),
  (37, 'PressInfoSet', '', 1, 4, 1, '/Manager/Admin/PressInfoSet', 364),
  (38, 'PrintShopInfo', '/Manager/Admin/PrintShopInfo', 1, 5, 1, '', 363),
  (39, 'PrintShop_del', '', 1, 5, 1, '/Manager/Admin/PrintShop_del', 362),
  (40, 'PrintShop_qiyong', '', 1, 5, 1, '/Manager/Admin/PrintShop_qiyong', 361),
  (41, 'PrintShop_repwd', '', 1, 5, 1, '/Manager/Admin/PrintShop_repwd', 360),
  (42, 'Setting_Action', '', 1, 6, 1, '/Manager/Admin/Setting_Action', 359),
  (43, 'DetialsSetting_Action', '', 1, 7, 1, '/Manager/Admin/DetialsSetting_Action', 358),
  (44, 'FlashDel', '', 1, 8, 1, '/Manager/Admin/FlashDel', 357),
  (45, 'FlashTg', '', 1, 8, 1, '/Manager/Admin/FlashTg', 356),
  (46, 'FlashBh', '', 1, 8, 1, '/Manager/Admin/FlashBh', 355),
  (47, 'FlashAdd', '/Manager/Admin/FlashAdd', 1, 8, 1, '', 354),
  (48, 'FlashAdd_Action', '', 1, 8, 1, '/Manager/Admin/FlashAdd_Action', 353),
  (49, 'FlashEdit', '/Manager/Admin/FlashEdit', 1, 8, 1, '', 352),
  (50, 'FlashEdit_Action', '', 1, 8, 1, '/Manager/Admin/FlashEdit_Action', 351),
  (51, 'SchoolAreaDel', '', 1, 9, 1, '/Manager/Admin/SchoolAreaDel', 350),
  (52, 'SchoolAreaAdd', '/Manager/Admin/SchoolAreaAdd', 1, 9, 1, '', 349),
  (53, 'SchoolAreaAdd_Action', '', 1, 9, 1, '/Manager/Admin/SchoolAreaAdd_Action', 348),
  (54, 'SchoolAreaEdit', '/Manager/Admin/SchoolAreaEdit', 1, 9, 1, '', 347),
  (55, 'SchoolAreaEdit_Action', '', 1, 9, 1, '/Manager/Admin/SchoolAreaEdit_Action', 346),
  (56, 'OldWord_Action', '', 1, 10, 1, '/Manager/Admin/OldWord_Action', 345),
  (57, 'MenuAdd', '/Manager/Admin/MenuAdd', 1, 11, 1, '', 344),
  (58, 'MenuAdd_Action', '', 1, 11, 1, '/Manager/Admin/MenuAdd_Action', 343),
  (59, 'MenuEdit', '/Manager/Admin/MenuEdit', 1, 11, 1, '', 342),
  (60, 'MenuEdit_Action', '', 1, 11, 1, '/Manager/Admin/MenuEdit_Action', 341),
  (61, 'MenuTg', '', 1, 11, 1, '/Manager/Admin/MenuTg', 340),
  (62, 'MenuBh', '', 1, 11, 1, '/Manager/Admin/MenuBh', 339),
  (63, 'MenuDel', '', 1, 11, 1, '/Manager/Admin/MenuDel', 338),
  -- DateManager
  (64, 'WenYinData', '/Manager/DateManager/WenYinData', 2, 0, 0, '', 337),
  (65, 'KuaiYinData', '/Manager/DateManager/KuaiYinData', 2, 0, 0, '', 336),
  (66, 'ServerData', '/Manager/DateManager/ServerData', 2, 0, 0, '', 335),
  (67, 'PrintOrder', '/Manager/DateManager/PrintOrder', 2, 0, 0, '', 334),
  (68, 'WenYinDataOutput', '', 2, 64, 1, '/Manager/DateManager/WenYinDataOutput', 333),
  (69, 'WenYinOrderDetails', '/Manager/DateManager/WenYinOrderDetails', 2, 64, 1, '', 332),
  (70, 'KuaiYinDataOutput', '', 2, 65, 1, '/Manager/DateManager/KuaiYinDataOutput', 331),
  (71, 'DoOrderDetails', '/Manager/DateManager/DoOrderDetails', 2, 64, 1, '', 330),
  (72, 'ServerDataOutput', '', 2, 66, 1, '/Manager/DateManager/ServerDataOutput', 329),
  -- Entrance
  (73, 'EntranceAppList', '/Manager/Entrance/EntranceAppList', 3, 0, 0, '', 328),
  (74, 'EntranceAppDel', '', 3, 73, 1, '/Manager/Entrance/EntranceAppDel', 327),
  (75, 'EntranceAppAdd', '/Manager/Entrance/EntranceAppAdd', 3, 73, 1, '', 326),
  (76, 'EntranceAppAdd_Action', '', 3, 73, 1, '/Manager/Entrance/EntranceAppAdd_Action', 325),
  (77, 'EntranceAppEdit', '/Manager/Entrance/EntranceAppEdit', 3, 73, 1, '', 324),
  (78, 'EntranceAppEdit_Action', '', 3, 73, 1, '/Manager/Entrance/EntranceAppEdit_Action', 323),
  (79, 'EntranceAppCount', '/Manager/Entrance/EntranceAppCount', 3, 73, 1, '', 322),
  -- DataDo
  (80, 'UserInfo_PaperWord_List', '/Manager/DataDo/UserInfo_PaperWord_List', 4, 0, 0, '', 321),
  -- Order
  (81, 'WordList', '/Manager/Order/WordList', 5, 0, 0, '', 320),
  (82, 'UserRechargeList', '/Manager/Order/UserRechargeList', 5, 0, 0, '', 319),
  (83, 'PrintList', '/Manager/Order/PrintList', 5, 0, 0, '', 318),
  (84, 'CourseList', '/Manager/Order/CourseList', 5, 0, 0, '', 317),
  (85, 'PrintOrder', '/Manager/Order/PrintOrder', 5, 0, 0, '', 316),
  (86, 'PutWithdraw', '/Manager/Order/PutWithdraw', 5, 0, 0, '', 315),
  (87, 'PrintShopRealTimeArrival', '/Manager/Order/PrintShopRealTimeArrival', 5, 0, 0, '', 314),
  (88, 'UserVipList', '/Manager/Order/UserVipList', 5, 0, 0, '', 313),
  (89, 'UserFreePrintList', '/Manager/Order/UserFreePrintList', 5, 0, 0, '', 312),
  (90, 'ShareWithdraw', '/Manager/Order/ShareWithdraw', 5, 0, 0, '', 311),
  (91, 'PrintOrderDetails', '/Manager/Order/PrintOrderDetails', 5, 85, 1, '', 310),
  (92, 'OrderPrint_Action', '', 5, 81, 1, '/Manager/Order/OrderPrint_Action', 309),
  (93, 'PutWithdrawToMoney', '/Manager/Order/PutWithdrawToMoney', 5, 86, 1, '', 308),
  (94, 'PutWithdrawToMoney_Action', '', 5, 86, 1, '/Manager/Order/PutWithdrawToMoney_Action', 307),
  (95, 'DownPrintShopRealTimeArrival', '', 5, 81, 1, '/Manager/Order/DownPrintShopRealTimeArrival', 306),
  (96, 'SettlementInfo', '/Manager/Order/SettlementInfo', 5, 90, 1, '', 305),
  (97, 'ShareWithdrawToMoney', '/Manager/Order/ShareWithdrawToMoney', 5, 90, 1, '', 304),
  (98, 'ShareWithdrawToMoney_Action', '', 5, 90, 1, '/Manager/Order/ShareWithdrawToMoney_Action', 303),
  -- User
  (99, 'UserList', '/Manager/User/UserList', 6, 0, 0, '', 302),
  (100, 'UserCollectList', '/Manager/User/UserCollectList', 6, 0, 0, '', 301),
  (101, 'UserBalanceList', '/Manager/User/UserBalanceList', 6, 0, 0, '', 300),
  (102, 'UserProfitList', '/Manager/User/UserProfitList', 6, 0, 0, '', 299),
  (103, 'UserWithdrawList', '/Manager/User/UserWithdrawList', 6, 0, 0, '', 298),
  (104, 'UserWordBuyList', '/Manager/User/UserWordBuyList', 6, 0, 0, '', 297),
  (105, 'WithdrawDoList', '/Manager/User/WithdrawDoList', 6, 0, 0, '', 296),
  (106, 'UserIntegral', '/Manager/User/UserIntegral', 6, 0, 0, '', 295),
  (107, 'UserDownVouchers', '/Manager/User/UserDownVouchers', 6, 0, 0, '', 294),
  (108, 'UserSetVip', '', 6, 99, 1, '/Manager/User/UserSetVip', 293),
  (109, 'ToUserMoney', '/Manager/User/ToUserMoney', 6, 99, 1, '', 292),
  (110, 'ToUserMoney_Action', '', 6, 99, 1, '/Manager/User/ToUserMoney_Action', 291),
  -- Coupon
  (111, 'RechargeList', '/Manager/Coupon/RechargeList', 7, 0, 0, '', 290),
  (112, 'CouponList', '/Manager/Coupon/CouponList', 7, 0, 0, '', 289),
  (113, 'UserCouponList', '/Manager/Coupon/UserCouponList', 7, 0, 0, '', 288),
  (114, 'CouponTypeList', '/Manager/Coupon/CouponTypeList', 7, 0, 0, '', 287),
  (115, 'GroupCouponList', '/Manager/Coupon/GroupCouponList', 7, 0, 0, '', 286),
  (116, 'SetUserShared', '/Manager/Coupon/SetUserShared', 7, 0, 0, '', 285),
  (117, 'SpecialCouponList', '/Manager/Coupon/SpecialCouponList', 7, 0, 0, '', 284),
  (118, 'ActivityCouponList', '/Manager/Coupon/ActivityCouponList', 7, 0, 0, '', 283),
  (119, 'RechargeDel', '', 7, 111, 1, '/Manager/Coupon/RechargeDel', 282),
  (120, 'RechargeAdd', '/Manager/Coupon/RechargeAdd', 7, 111, 1, '', 281),
  (121, 'RechargeAdd_Action', '', 7, 111, 1, '/Manager/Coupon/RechargeAdd_Action', 280),
  (122, 'RechargeEdit', '/Manager/Coupon/RechargeEdit', 7, 111, 1, '', 279),
  (123, 'RechargeEdit_Action', '', 7, 111, 1, '/Manager/Coupon/RechargeEdit_Action', 278),
  (124, 'CouponDel', '', 7, 112, 1, '/Manager/Coupon/CouponDel', 277),
  (125, 'CouponAdd', '/Manager/Coupon/CouponAdd', 7, 112, 1, '', 276),
  (126, 'CouponAdd_Action', '', 7, 112, 1, '/Manager/Coupon/CouponAdd_Action', 275),
  (127, 'CouponEdit', '/Manager/Coupon/CouponEdit', 7, 112, 1, '', 274),
  (128, 'CouponEdit_Action', '', 7, 112, 1, '/Manager/Coupon/CouponEdit_Action', 273),
  (129, 'CouponTypeDel', '', 7, 114, 1, '/Manager/Coupon/CouponTypeDel', 272),
  (130, 'CouponTypeAdd', '/Manager/Coupon/CouponTypeAdd', 7, 114, 1, '', 271),
  (131, 'CouponTypeAdd_Action', '', 7, 114, 1, '/Manager/Coupon/CouponTypeAdd_Action', 270),
  (132, 'CouponTypeEdit', '/Manager/Coupon/CouponTypeEdit', 7, 114, 1, '', 269),
  (133, 'CouponTypeEdit_Action', '', 7, 114, 1, '/Manager/Coupon/CouponTypeEdit_Action', 268),
  (134, 'GroupCouponDel', '', 7, 115, 1, '/Manager/Coupon/GroupCouponDel', 267),
  (135, 'GroupCouponAdd', '/Manager/Coupon/GroupCouponAdd', 7, 115, 1, '', 266),
  (136, 'GroupCouponAdd_Action', '', 7, 115, 1, '/Manager/Coupon/GroupCouponAdd_Action', 265),
  (137, 'PrintCouponQCord', '/Manager/Coupon/PrintCouponQCord', 7, 111, 1, '', 264),
  (138, 'SetUserShared_Action', '', 7, 116, 1, '/Manager/Coupon/SetUserShared_Action', 263),
  (139, 'ReCreatQrCode', '', 7, 111, 1, '/Manager/Coupon/ReCreatQrCode', 262),
  (140, 'SpecialCouponDel', '', 7, 117, 1, '/Manager/Coupon/SpecialCouponDel', 261),
  (141, 'SpecialCouponAdd', '/Manager/Coupon/SpecialCouponAdd', 7, 117, 1, '', 260),
  (142, 'SpecialCouponAdd_Action', '', 7, 117, 1, '/Manager/Coupon/SpecialCouponAdd_Action', 259),
  (143, 'SpecialCouponQueryUser', '', 7, 117, 1, '/Manager/Coupon/SpecialCouponQueryUser', 258),
  (144, 'ActivityCouponDel', '', 7, 118, 1, '/Manager/Coupon/ActivityCouponDel', 257),
  (145, 'ActivityCouponAdd', '/Manager/Coupon/ActivityCouponAdd', 7, 118, 1, '', 256),
  (146, 'ActivityCouponAdd_Action', '', 7, 118, 1, '/Manager/Coupon/ActivityCouponAdd_Action', 255),
  (147, 'ActivityCouponEdit', '/Manager/Coupon/ActivityCouponEdit', 7, 118, 1, '', 254),
  (148, 'ActivityCouponEdit_Action', '', 7, 118, 1, '/Manager/Coupon/ActivityCouponEdit_Action', 253),
  (149, 'ActivityCouponQCord', '/Manager/Coupon/ActivityCouponQCord', 7, 118, 1, '', 252),
  -- Share
  (150, 'ClassTypeShareNo', '/Manager/Share/ClassTypeShareNo', 8, 0, 0, '', 251),
  (151, 'ClassTypeShareNo_Shared', '', 8, 150, 1, '/Manager/Share/ClassTypeShareNo_Shared', 250),
  (152, 'ClassTypeShare', '/Manager/Share/ClassTypeShare', 8, 150, 1, '', 249),
  (153, 'ClassTypeShare_Shared', '', 8, 150, 1, '/Manager/Share/ClassTypeShare_Shared', 248),
  (154, 'AlbumShareNo', '/Manager/Share/AlbumShareNo', 8, 150, 1, '', 247),
  (155, 'AlbumShareNo_Shared', '', 8, 150, 1, '/Manager/Share/AlbumShareNo_Shared', 246),
  (156, 'AlbumShare', '/Manager/Share/AlbumShare', 8, 150, 1, '', 245),
  (157, 'AlbumShare_Shared', '', 8, 150, 1, '/Manager/Share/AlbumShare_Shared', 244),
  -- Word
  (158, 'ClassTypeList', '/Manager/Word/ClassTypeList', 9, 0, 0, '', 243),
  (159, 'StyleTypeList', '/Manager/Word/StyleTypeList', 9, 0, 0, '', 242),
  (160, 'AlbumList', '/Manager/Word/AlbumList', 9, 0, 0, '', 241),
  (161, 'WordList', '/Manager/Word/WordList', 9, 0, 0, '', 240),
  (162, 'WaitWordList', '/Manager/Word/WaitWordList', 9, 0, 0, '', 239),
  (163, 'PassWordList', '/Manager/Word/PassWordList', 9, 0, 0, '', 238),
  (164, 'BackWordList', '/Manager/Word/BackWordList', 9, 0, 0, '', 237),
  (165, 'FileList', '/Manager/Word/FileList', 9, 0, 0, '', 236),
  (166, 'TypeList', '/Manager/Word/TypeList', 9, 0, 0, '', 235),
  (167, 'WordSharedNo', '/Manager/Word/WordSharedNo', 9, 0, 0, '', 234),
  (168, 'WordShared', '/Manager/Word/WordShared', 9, 0, 0, '', 233),
  (169, 'WordImport', '/Manager/Word/WordImport', 9, 0, 0, '', 232),
  (170, 'ClassTypeDel', '', 9, 158, 1, '/Manager/Word/ClassTypeDel', 231),
  (171, 'ClassTypeShare', '', 9, 158, 1, '/Manager/Word/ClassTypeShare', 230),
  (172, 'ClassTypeAdd', '/Manager/Word/ClassTypeAdd', 9, 158, 1, '', 229),
  (173, 'ClassTypeAdd_Action', '', 9, 158, 1, '/Manager/Word/ClassTypeAdd_Action', 228),
  (174, 'ClassTypeEdit', '/Manager/Word/ClassTypeEdit', 9, 158, 1, '', 227),
  (175, 'ClassTypeEdit_Action', '', 9, 158, 1, '/Manager/Word/ClassTypeEdit_Action', 226),
  (176, 'StyleTypeDel', '', 9, 159, 1, '/Manager/Word/StyleTypeDel', 225),
  (177, 'StyleTypeAdd', '/Manager/Word/StyleTypeAdd', 9, 159, 1, '', 224),
  (178, 'StyleTypeAdd_Action', '', 9, 159, 1, '/Manager/Word/StyleTypeAdd_Action', 223),
  (179, 'StyleTypeEdit', '/Manager/Word/StyleTypeEdit', 9, 159, 1, '', 222),
  (180, 'StyleTypeEdit_Action', '', 9, 159, 1, '/Manager/Word/StyleTypeEdit_Action', 221),
  (181, 'AlbumDel', '', 9, 160, 1, '/Manager/Word/AlbumDel', 220),
  (182, 'AlbumShare', '', 9, 160, 1, '/Manager/Word/AlbumShare', 219),
  (183, 'AlbumAdd', '/Manager/Word/AlbumAdd', 9, 160, 1, '', 218),
  (184, 'AlbumAdd_Action', '', 9, 160, 1, '/Manager/Word/AlbumAdd_Action', 217),
  (185, 'AlbumEdit', '/Manager/Word/AlbumEdit', 9, 160, 1, '', 216),
  (186, 'AlbumEdit_Action', '', 9, 160, 1, '/Manager/Word/AlbumEdit_Action', 215),
  (187, 'WordDel', '', 9, 161, 1, '/Manager/Word/WordDel', 214),
  (188, 'WordShare', '', 9, 167, 1, '/Manager/Word/WordShare', 213),
  (189, 'WordAdd', '/Manager/Word/WordAdd', 9, 161, 1, '', 212),
  (190, 'WordAdd_Action', '', 9, 161, 1, '/Manager/Word/WordAdd_Action', 211),
  (191, 'WordEdit', '/Manager/Word/WordEdit', 9, 161, 1, '', 210),
  (192, 'WordEdit_Action', '', 9, 161, 1, '/Manager/Word/WordEdit_Action', 209),
  (193, 'WordFileDel', '', 9, 161, 1, '/Manager/Word/WordFileDel', 208),
  (194, 'GetFileSize', '', 9, 158, 1, '/Manager/Word/GetFileSize', 207),
  (195, 'GenerateWordImage', '', 9, 158, 1, '/Manager/Word/GenerateWordImage', 206),
  (196, 'WordLook', '/Manager/Word/WordLook', 9, 161, 1, '', 205),
  (197, 'WordQCord', '/Manager/Word/WordQCord', 9, 161, 1, '', 204),
  (198, 'WordSharedNo_Shared', '', 9, 167, 1, '/Manager/Word/WordSharedNo_Shared', 203),
  (199, 'WordShared_Shared', '', 9, 167, 1, '/Manager/Word/WordShared_Shared', 202),
  (200, 'WordImport_Action', '', 9, 169, 1, '/Manager/Word/WordImport_Action', 201),
  -- WordGrade
  (201, 'WordClass', '/Manager/WordGrade/WordClass', 10, 0, 0, '', 200),
  (202, 'WordData', '/Manager/WordGrade/WordData', 10, 0, 0, '', 199),
  (203, 'WordFeat', '/Manager/WordGrade/WordFeat', 10, 0, 0, '', 198),
  (204, 'AddSchool', '/Manager/WordGrade/AddSchool', 10, 201, 1, '', 197),
  (205, 'AddSchoolAction', '', 10, 201, 1, '/Manager/WordGrade/AddSchoolAction', 196),
  (206, 'EditSchool', '/Manager/WordGrade/EditSchool', 10, 201, 1, '', 195),
  (207, 'EditSchoolAction', '', 10, 201, 1, '/Manager/WordGrade/EditSchoolAction', 194),
  (208, 'DelSchool', '', 10, 201, 1, '/Manager/WordGrade/DelSchool', 193),
  (209, 'AddCollege', '/Manager/WordGrade/AddCollege', 10, 201, 1, '', 192),
  (210, 'AddCollegeAction', '', 10, 201, 1, '/Manager/WordGrade/AddCollegeAction', 191),
  (211, 'EditCollege', '/Manager/WordGrade/EditCollege', 10, 201, 1, '', 190),
  (212, 'EditCollegeAction', '', 10, 201, 1, '/Manager/WordGrade/EditCollegeAction', 189),
  (213, 'DelCollege', '', 10, 201, 1, '/Manager/WordGrade/DelCollege', 188),
  (214, 'AddProfession', '/Manager/WordGrade/AddProfession', 10, 201, 1, '', 187),
  (215, 'AddProfessionAction', '', 10, 201, 1, '/Manager/WordGrade/AddProfessionAction', 186),
  (216, 'EditProfession', '/Manager/WordGrade/EditProfession', 10, 201, 1, '', 185),
  (217, 'EditProfessionAction', '', 10, 201, 1, '/Manager/WordGrade/EditProfessionAction', 184),
  (218, 'DelProfession', '', 10, 201, 1, '/Manager/WordGrade/DelProfession', 183),
  (219, 'AddSubject', '/Manager/WordGrade/AddSubject', 10, 201, 1, '', 182),
  (220, 'AddSubjectAction', '', 10, 201, 1, '/Manager/WordGrade/AddSubjectAction', 181),
  (221, 'EditSubject', '/Manager/WordGrade/EditSubject', 10, 201, 1, '', 180),
  (222, 'EditSubjectAction', '', 10, 201, 1, '/Manager/WordGrade/EditSubjectAction', 179),
  (223, 'DelSubject', '', 10, 201, 1, '/Manager/WordGrade/DelSubject', 178),
  (224, 'AddSubjectClass', '/Manager/WordGrade/AddSubjectClass', 10, 201, 1, '', 177),
  (225, 'AddSubjectClassAction', '', 10, 201, 1, '/Manager/WordGrade/AddSubjectClassAction', 176),
  (226, 'EditSubjectClass', '/Manager/WordGrade/EditSubjectClass', 10, 201, 1, '', 175),
  (227, 'EditSubjectClassAction', '', 10, 201, 1, '/Manager/WordGrade/EditSubjectClassAction', 174),
  (228, 'DelSubjectClass', '', 10, 201, 1, '/Manager/WordGrade/DelSubjectClass', 173),
  (229, 'CreateSubjectClass', '', 10, 201, 1, '/Manager/WordGrade/CreateSubjectClass', 172),
  (230, 'CreateJson', '', 10, 201, 1, '/Manager/WordGrade/CreateJson', 171),
  (231, 'DataOutput', '', 10, 201, 1, '/Manager/WordGrade/DataOutput', 170),
  (232, 'AddFeatA', '/Manager/WordGrade/AddFeatA', 10, 201, 1, '', 169),
  (233, 'AddFeatA_Action', '', 10, 201, 1, '/Manager/WordGrade/AddFeatA_Action', 168),
  (234, 'EditFeatA', '/Manager/WordGrade/EditFeatA', 10, 201, 1, '', 167),
  (235, 'EditFeatA_Action', '', 10, 201, 1, '/Manager/WordGrade/EditFeatA_Action', 166),
  (236, 'DelFeatA', '', 10, 201, 1, '/Manager/WordGrade/DelFeatA', 165),
  (237, 'AddFeatB', '/Manager/WordGrade/AddFeatB', 10, 201, 1, '', 164),
  (238, 'AddFeatB_Action', '', 10, 201, 1, '/Manager/WordGrade/AddFeatB_Action', 163),
  (239, 'EditFeatB', '/Manager/WordGrade/EditFeatB', 10, 201, 1, '', 162),
  (240, 'EditFeatB_Action', '', 10, 201, 1, '/Manager/WordGrade/EditFeatB_Action', 161),
  (241, 'DelFeatB', '', 10, 201, 1, '/Manager/WordGrade/DelFeatB', 160),
  (242, 'AddFeatC', '/Manager/WordGrade/AddFeatC', 10, 201, 1, '', 159),
  (243, 'AddFeatC_Action', '', 10, 201, 1, '/Manager/WordGrade/AddFeatC_Action', 158),
  (244, 'EditFeatC', '/Manager/WordGrade/EditFeatC', 10, 201, 1, '', 157),
  (245, 'EditFeatC_Action', '', 10, 201, 1, '/Manager/WordGrade/EditFeatC_Action', 156),
  (246, 'DelFeatC', '', 10, 201, 1, '/Manager/WordGrade/DelFeatC', 155),
  (247, 'AddFeatD', '/Manager/WordGrade/AddFeatD', 10, 201, 1, '', 154),
  (248, 'AddFeatD_Action', '', 10, 201, 1, '/Manager/WordGrade/AddFeatD_Action', 153),
  (249, 'EditFeatD', '/Manager/WordGrade/EditFeatD', 10, 201, 1, '', 152),
  (250, 'EditFeatD_Action', '', 10, 201, 1, '/Manager/WordGrade/EditFeatD_Action', 151),
  (251, 'DelFeatD', '', 10, 201, 1, '/Manager/WordGrade/DelFeatD', 150),
  (252, 'AddFeatE', '/Manager/WordGrade/AddFeatE', 10, 201, 1, '', 149),
  (253, 'AddFeatE_Action', '', 10, 201, 1, '/Manager/WordGrade/AddFeatE_Action', 148),
  (254, 'EditFeatE', '/Manager/WordGrade/EditFeatE', 10, 201, 1, '', 147),
  (255, 'EditFeatE_Action', '', 10, 201, 1, '/Manager/WordGrade/EditFeatE_Action', 146),
  (256, 'DelFeatE', '', 10, 201, 1, '/Manager/WordGrade/DelFeatE', 145),
  -- Course
  (257, 'CourseList', '/Manager/Course/CourseList', 11, 0, 0, '', 144),
  (258, 'ChapterList', '/Manager/Course/ChapterList', 11, 0, 0, '', 143),
  (259, 'CodeCreatList', '/Manager/Course/CodeCreatList', 11, 0, 0, '', 142),
  (260, 'CourseSharedNo', '/Manager/Course/CourseSharedNo', 11, 0, 0, '', 141),
  (261, 'CourseShared', '/Manager/Course/CourseShared', 11, 0, 0, '', 140),
  (262, 'ChapterSharedNo', '/Manager/Course/ChapterSharedNo', 11, 0, 0, '', 139),
  (263, 'ChapterShared', '/Manager/Course/ChapterShared', 11, 0, 0, '', 138),
  (264, 'GroupList', '/Manager/Course/GroupList', 11, 0, 0, '', 137),
  (265, 'PingjiaList', '/Manager/Course/PingjiaList', 11, 0, 0, '', 136),
  (266, 'Index', '/Manager/Course/Index', 11, 0, 0, '', 135),
  (267, 'Add', '/Manager/Course/Add', 11, 0, 0, '', 134),
  (268, 'Edit', '/Manager/Course/Edit', 11, 0, 0, '', 133),
  (269, 'Del', '/Manager/Course/Del', 11, 0, 0, '', 132),
  (270, 'ModuleList', '/Manager/Course/ModuleList', 11, 0, 0, '', 131),
  (271, 'AddModule', '/Manager/Course/AddModule', 11, 0, 0, '', 130),
  (272, 'EditModule', '/Manager/Course/EditModule', 11, 0, 0, '', 129),
  (273, 'DelModule', '/Manager/Course/DelModule', 11, 0, 0, '', 128),
  (274, 'TalkList', '/Manager/Course/TalkList', 11, 0, 0, '', 127),
  (275, 'AddTalk', '/Manager/Course/AddTalk', 11, 0, 0, '', 126),
  (276, 'EditTalk', '/Manager/Course/EditTalk', 11, 0, 0, '', 125),
  (277, 'DelTalk', '/Manager/Course/DelTalk', 11, 0, 0, '', 124),
  (278, 'SourceList', '/Manager/Course/SourceList', 11, 0, 0, '', 123),
  (279, 'ModuleSourceFileList', '/Manager/Course/ModuleSourceFileList', 11, 0, 0, '', 122),
  (280, 'UpdateChapter', '/Manager/Course/UpdateChapter', 11, 0, 0, '', 121),
  (281, 'ModuleSourceFileUpdate', '/Manager/Course/ModuleSourceFileUpdate', 11, 0, 0, '', 120),
  (282, 'CourseDel', '', 11, 257, 1, '/Manager/Course/CourseDel', 119),
  (283, 'CourseShare', '', 11, 260, 1, '/Manager/Course/CourseShare', 118),
  (284, 'CourseAdd', '/Manager/Course/CourseAdd', 11, 257, 1, '', 117),
  (285, 'CourseAdd_Action', '', 11, 257, 1, '/Manager/Course/CourseAdd_Action', 116),
  (286, 'CourseEdit', '/Manager/Course/CourseEdit', 11, 257, 1, '', 115),
  (287, 'CourseEdit_Action', '', 11, 257, 1, '/Manager/Course/CourseEdit_Action', 114),
  (288, 'CourseQCord', '/Manager/Course/CourseQCord', 11, 257, 1, '', 113),
  (289, 'ChapterDel', '', 11, 258, 1, '/Manager/Course/ChapterDel', 112),
  (290, 'ChapterShare', '', 11, 262, 1, '/Manager/Course/ChapterShare', 111),
  (291, 'ChapterAdd', '/Manager/Course/ChapterAdd', 11, 258, 1, '', 110),
  (292, 'ChapterAdd_Action', '', 11, 258, 1, '/Manager/Course/ChapterAdd_Action', 109),
  (293, 'ChapterEdit', '/Manager/Course/ChapterEdit', 11, 258, 1, '', 108),
  (294, 'ChapterEdit_Action', '', 11, 258, 1, '/Manager/Course/ChapterEdit_Action', 107),
  (295, 'ChapterQCord', '/Manager/Course/ChapterQCord', 11, 258, 1, '', 106),
  (296, 'CodeAdd_Action', '', 11, 259, 1, '/Manager/Course/CodeAdd_Action', 105),
  (297, 'ChapterCodeCreatList', '/Manager/Course/ChapterCodeCreatList', 11, 258, 1, '', 104),
  (298, 'ChapterCodeAdd_Action', '', 11, 258, 1, '/Manager/Course/ChapterCodeAdd_Action', 103),
  (299, 'CodeNoUsed', '/Manager/Course/CodeNoUsed', 11, 259, 1, '', 102),
  (300, 'CodeUsed', '/Manager/Course/CodeUsed', 11, 259, 1, '', 101),
  (301, 'ChapterCodeNoUsed', '/Manager/Course/ChapterCodeNoUsed', 11, 258, 1, '', 100),
  (302, 'ChapterUsed', '/Manager/Course/ChapterUsed', 11, 258, 1, '', 99),
  (303, 'CourseSharedNo_Shared', '', 11, 260, 1, '/Manager/Course/CourseSharedNo_Shared', 98),
  (304, 'CourseShared_Shared', '', 11, 260, 1, '/Manager/Course/CourseShared_Shared', 97),
  (305, 'ChapterSharedNo_Shared', '', 11, 262, 1, '/Manager/Course/ChapterSharedNo_Shared', 96),
  (306, 'ChapterShared_Shared', '', 11, 262, 1, '/Manager/Course/ChapterShared_Shared', 95),
  (307, 'GroupDel', '', 11, 264, 1, '/Manager/Course/GroupDel', 94),
  (308, 'GroupAdd', '/Manager/Course/GroupAdd', 11, 264, 1, '', 93),
  (309, 'GroupAdd_Action', '', 11, 264, 1, '/Manager/Course/GroupAdd_Action', 92),
  (310, 'GroupEdit', '/Manager/Course/GroupEdit', 11, 264, 1, '', 91),
  (311, 'GroupEdit_Action', '', 11, 264, 1, '/Manager/Course/GroupEdit_Action', 90),
  (312, 'PingjiaCheck', '/Manager/Course/PingjiaCheck', 11, 265, 1, '', 89),
  (313, 'PingjiaCheck_Action', '', 11, 265, 1, '/Manager/Course/PingjiaCheck_Action', 88),
  -- Server
  (314, 'PublicProject', '/Manager/Server/PublicProject', 12, 0, 0, '', 87),
  (315, 'ProfessionProject', '/Manager/Server/ProfessionProject', 12, 0, 0, '', 86),
  (316, 'OneToOneProject', '/Manager/Server/OneToOneProject', 12, 0, 0, '', 85),
  (317, 'OrderList', '/Manager/Server/OrderList', 12, 0, 0, '', 84),
  (318, 'PrintOrderList', '/Manager/Server/PrintOrderList', 12, 0, 0, '', 83),
  (319, 'PrintOrderPayList', '/Manager/Server/PrintOrderPayList', 12, 0, 0, '', 82),
  (320, 'ServerQCord', '/Manager/Server/ServerQCord', 12, 314, 1, '', 81),
  (321, 'PublicProjectAdd', '/Manager/Server/PublicProjectAdd', 12, 314, 1, '', 80),
  (322, 'PublicProjectAdd_Action', '', 12, 314, 1, '/Manager/Server/PublicProjectAdd_Action', 79),
  (323, 'PublicProjectEdit', '/Manager/Server/PublicProjectEdit', 12, 314, 1, '', 78),
  (324, 'PublicProjectEdit_Action', '', 12, 314, 1, '/Manager/Server/PublicProjectEdit_Action', 77),
  (325, 'PublicProjectDel', '', 12, 314, 1, '/Manager/Server/PublicProjectDel', 76),
  (326, 'ProfessionProjectAdd', '/Manager/Server/ProfessionProjectAdd', 12, 315, 1, '', 75),
  (327, 'ProfessionProjectAdd_Action', '', 12, 315, 1, '/Manager/Server/ProfessionProjectAdd_Action', 74),
  (328, 'ProfessionProjectEdit', '/Manager/Server/ProfessionProjectEdit', 12, 315, 1, '', 73),
  (329, 'ProfessionProjectEdit_Action', '', 12, 315, 1, '/Manager/Server/ProfessionProjectEdit_Action', 72),
  (330, 'ProfessionProjectDel', '', 12, 315, 1, '/Manager/Server/ProfessionProjectDel', 71),
  (331, 'OneToOneProjectAdd', '/Manager/Server/OneToOneProjectAdd', 12, 316, 1, '', 70),
  (332, 'OneToOneProjectAdd_Action', '', 12, 316, 1, '/Manager/Server/OneToOneProjectAdd_Action', 69),
  (333, 'OneToOneProjectEdit', '/Manager/Server/OneToOneProjectEdit', 12, 316, 1, '', 68),
  (334, 'OneToOneProjectEdit_Action', '', 12, 316, 1, '/Manager/Server/OneToOneProjectEdit_Action', 67),
  (335, 'OneToOneProjectDel', '', 12, 316, 1, '/Manager/Server/OneToOneProjectDel', 66),
  (336, 'OrderDetails', '/Manager/Server/OrderDetails', 12, 317, 1, '', 65),
  (337, 'PrintOrderDetails', '/Manager/Server/PrintOrderDetails', 12, 318, 1, '', 64),
  (338, 'OrderPrint_Action', '', 12, 317, 1, '/Manager/Server/OrderPrint_Action', 63),
  (339, 'DownProject', '', 12, 314, 1, '/Manager/Server/DownProject', 62),
  -- KuaiYin
  (340, 'MenuList', '/Manager/KuaiYin/MenuList', 13, 0, 0, '', 61),
  (341, 'MessageList', '/Manager/KuaiYin/MessageList', 13, 0, 0, '', 60),
  (342, 'OrderList1', '/Manager/KuaiYin/OrderList1', 13, 0, 0, '', 59),
  (343, 'OrderList', '/Manager/KuaiYin/OrderList', 13, 0, 0, '', 58),
  (344, 'FileList', '/Manager/KuaiYin/FileList', 13, 0, 0, '', 57),
  (345, 'HelperSet', '/Manager/KuaiYin/HelperSet', 13, 0, 0, '', 56),
  (346, 'ServiceList', '/Manager/KuaiYin/ServiceList', 13, 0, 0, '', 55),
  (347, 'FaceList', '/Manager/KuaiYin/FaceList', 13, 0, 0, '', 54),
  (348, 'DoOrderList', '/Manager/KuaiYin/DoOrderList', 13, 0, 0, '', 53),
  (349, 'MenuDel', '', 13, 340, 1, '/Manager/KuaiYin/MenuDel', 52),
  (350, 'MenuAdd', '/Manager/KuaiYin/MenuAdd', 13, 340, 1, '', 51),
  (351, 'MenuAdd_Action', '', 13, 340, 1, '/Manager/KuaiYin/MenuAdd_Action', 50),
  (352, 'MenuEdit', '/Manager/KuaiYin/MenuEdit', 13, 340, 1, '', 49),
  (353, 'MenuEdit_Action', '', 13, 340, 1, '/Manager/KuaiYin/MenuEdit_Action', 48),
  (354, 'MessageDel', '', 13, 341, 1, '/Manager/KuaiYin/MessageDel', 47),
  (355, 'MessageAdd_Action', '', 13, 341, 1, '/Manager/KuaiYin/MessageAdd_Action', 46),
  (356, 'MessageDetails', '/Manager/KuaiYin/MessageDetails', 13, 341, 1, '', 45),
  (357, 'OrderPrint_Action', '', 13, 342, 1, '/Manager/KuaiYin/OrderPrint_Action', 44),
  (358, 'OrderDetails', '/Manager/KuaiYin/OrderDetails', 13, 342, 1, '', 43),
  (359, 'HelperSet_Action', '', 13, 345, 1, '/Manager/KuaiYin/HelperSet_Action', 42),
  (360, 'ServiceDel', '', 13, 346, 1, '/Manager/KuaiYin/ServiceDel', 41),
  (361, 'ServiceAdd', '/Manager/KuaiYin/ServiceAdd', 13, 346, 1, '', 40),
  (362, 'ServiceAdd_Action', '', 13, 346, 1, '/Manager/KuaiYin/ServiceAdd_Action', 39),
  (363, 'ServiceEdit', '/Manager/KuaiYin/ServiceEdit', 13, 346, 1, '', 38),
  (364, 'ServiceEdit_Action', '', 13, 346, 1, '/Manager/KuaiYin/ServiceEdit_Action', 37),
  (365, 'FaceDetails', '/Manager/KuaiYin/FaceDetails', 13, 347, 1, '', 36),
  (366, 'FaceDo', '/Manager/KuaiYin/FaceDo', 13, 347, 1, '', 35),
  (367, 'FaceDo_Action', '', 13, 347, 1, '/Manager/KuaiYin/FaceDo_Action', 34),
  (368, 'FaceFinsh', '/Manager/KuaiYin/FaceFinsh', 13, 347, 1, '', 33),
  (369, 'FaceFinsh_Action', '', 13, 347, 1, '/Manager/KuaiYin/FaceFinsh_Action', 32),
  (370, 'DoOrderDetails', '/Manager/KuaiYin/DoOrderDetails', 13, 348, 1, '', 31),
  -- SyveNiaPrinters
  (371, 'PrinterList', '/Manager/SyveNiaPrinters/PrinterList', 14, 0, 0, '', 30),
  (372, 'PrinterImport', '/Manager/SyveNiaPrinters/PrinterImport', 14, 0, 0, '', 29),
  (373, 'PrinterLogList', '/Manager/SyveNiaPrinters/PrinterLogList', 14, 0, 0, '', 28),
  (374, 'PrintPriceList', '/Manager/SyveNiaPrinters/PrintPriceList', 14, 0, 0, '', 27),
  (375, 'SyveNiaPrintersDel', '', 14, 371, 1, '/Manager/SyveNiaPrinters/SyveNiaPrintersDel', 26),
  (376, 'PrinterImport_Action', '', 14, 372, 1, '/Manager/SyveNiaPrinters/PrinterImport_Action', 25),
  (377, 'SyveNiaPrintersAdd', '/Manager/SyveNiaPrinters/SyveNiaPrintersAdd', 14, 371, 1, '', 24),
  (378, 'SyveNiaPrintersAdd_Action', '', 14, 371, 1, '/Manager/SyveNiaPrinters/SyveNiaPrintersAdd_Action', 23),
  (379, 'SyveNiaPrintersEdit', '/Manager/SyveNiaPrinters/SyveNiaPrintersEdit', 14, 371, 1, '', 22),
  (380, 'SyveNiaPrintersEdit_Action', '', 14, 371, 1, '/Manager/SyveNiaPrinters/SyveNiaPrintersEdit_Action', 21),
  (381, 'PrinterPriceDel', '', 14, 371, 1, '/Manager/SyveNiaPrinters/PrinterPriceDel', 20),
  (382, 'PrintPriceAdd', '/Manager/SyveNiaPrinters/PrintPriceAdd', 14, 374, 1, '', 19),
  (383, 'PrintPriceAdd_Action', '', 14, 374, 1, '/Manager/SyveNiaPrinters/PrintPriceAdd_Action', 18),
  (384, 'PrintPriceEdit', '/Manager/SyveNiaPrinters/PrintPriceEdit', 14, 374, 1, '', 17),
  (385, 'PrintPriceEdit_Action', '', 14, 374, 1, '/Manager/SyveNiaPrinters/PrintPriceEdit_Action', 16),
  (386, 'PrintPrice', '/Manager/SyveNiaPrinters/PrintPrice', 14, 374, 1, '', 15),
  (387, 'PrintQCord', '/Manager/SyveNiaPrinters/PrintQCord', 14, 371, 1, '', 14),
  -- Wx
  (388, 'MenuList', '/Manager/Wx/MenuList', 15, 0, 0, '', 13),
  (389, 'ReplyList', '/Manager/Wx/ReplyList', 15, 0, 0, '', 12),
  (390, 'MenuDel', '', 15, 388, 1, '/Manager/Wx/MenuDel', 11),
  (391, 'MenuUpload', '', 15, 388, 1, '/Manager/Wx/MenuUpload', 10),
  (392, 'MenuAdd', '/Manager/Wx/MenuAdd', 15, 388, 1, '', 9),
  (393, 'MenuAdd_Action', '', 15, 388, 1, '/Manager/Wx/MenuAdd_Action', 8),
  (394, 'MenuEdit', '/Manager/Wx/MenuEdit', 15, 388, 1, '', 7),
  (395, 'MenuEdit_Action', '', 15, 388, 1, '/Manager/Wx/MenuEdit_Action', 6),
  (396, 'ReplyDel', '', 15, 389, 1, '/Manager/Wx/ReplyDel', 5),
  (397, 'ReplyAdd', '/Manager/Wx/ReplyAdd', 15, 389, 1, '', 4),
  (398, 'ReplyAdd_Action', '', 15, 389, 1, '/Manager/Wx/ReplyAdd_Action', 3),
  (399, 'ReplyEdit', '/Manager/Wx/ReplyEdit', 15, 389, 1, '', 2),
  (400, 'ReplyEdit_Action', '', 15, 389, 1, '/Manager/Wx/ReplyEdit_Action', 1),
  -- The course module's file page (Course/ModuleSourceFileADD hands on to UpdateChapter, whose
  -- view login check reads this action's own path)
  (401, 'ModuleSourceFileADD', '/Manager/Course/ModuleSourceFileADD', 11, 0, 0, '', 0),
  -- The code exports and the revenue counts, which check the admin's login and permission
  (402, 'CodeDown', '/Manager/Course/CodeDown', 11, 259, 1, '', 0),
  (403, 'ChapterCodeDown', '/Manager/Course/ChapterCodeDown', 11, 258, 1, '', 0),
  (404, 'EntranceAppCount_Action', '', 3, 73, 1, '/Manager/Entrance/EntranceAppCount_Action', 0),
  (405, 'EntranceAppTimeCount_Action', '', 3, 73, 1, '/Manager/Entrance/EntranceAppTimeCount_Action', 0),
  -- The module file upload, the talks' file-list rewrite and the platform statistics report
  (406, 'MulitUpload', '', 11, 280, 1, '/Manager/Course/MulitUpload', 0),
  (407, 'ChangeScore', '', 11, 274, 1, '/Manager/Course/ChangeScore', 0),
  (408, 'GetSystemInfo', '/Api/GetSystemInfo', 2, 64, 1, '', 0);
-- The first admin (README: administrator / admin123; the password as Encrypt.MD5 stores it),
-- holding every permission entry. a_id 10001 and the name administrator are the ones the code
-- protects (admin_info_del, admin_info_qiyong, admin_info_update).
INSERT INTO "admininfo" ("a_id", "a_atid", "a_ciid", "a_loginname", "a_password", "a_name", "a_phone", "a_qiyong")
  SELECT 10001, group_concat("p_id", ','), 0, 'administrator', '0192023A7BBD73250516F069DF18B500', '超级管理员', '', 1 FROM "permissioninfo";
-- The platform settings and texts, which Setting_Action and DetialsSetting_Action only
-- update, keyed by c_id (no 0, so that no reader by no finds them; 10016-10018 are KuaiYin's)...
INSERT INTO "cpconfiginfo" ("c_id", "c_title", "c_ht", "no") VALUES
  (10001, '充值协议', '', 0),
  (10002, '常见问题', '', 0),
  (10003, '客服热线', '', 0),
  (10004, '网站名称', 'SharePint', 0),
  (10005, '网站标题', 'SharePint', 0),
  (10006, '邮件服务器', '', 0),
  (10007, '邮件端口', '', 0),
  (10008, '邮箱账号', '', 0),
  (10009, '邮箱密码', '', 0),
  (10010, '发件人', '', 0),
  (10011, '邮件内容', '', 0),
  (10012, '提现手续费', '0', 0),
  (10013, '提现说明', '', 0),
  (10014, '提现说明2', '', 0),
  (10015, '距离(米)', '5000', 0),
  (10019, '学霸帮助', '', 0),
  (10020, '平台分成协议', '', 0),
  (10021, '弹窗广告开启', '0', 0),
  (10022, '广告秒数', '5', 0),
  (10023, '广告内容', '', 0),
  (10024, '二维码', '', 0),
  (10025, '推广二维码', '', 0);
-- ... and keyed by no (c_id = no), with the defaults Setting shows when a row is missing.
INSERT INTO "cpconfiginfo" ("c_id", "c_title", "c_ht", "no") VALUES
  (11, '默认学校', '0', 11),
  (12, '默认学院', '0', 12),
  (13, '默认专业', '0', 13),
  (14, '默认科目', '0', 14),
  (15, '默认科目分类', '0', 15),
  (20, '作者分成%', '40', 20),
  (21, '分享1', '0', 21),
  (22, '分享2', '0', 22),
  (23, '分享%', '30', 23),
  (24, '分享天数', '7', 24);
-- The sharing and scan rewards and the share poster's layout, which SetUserShared_Action only
-- updates, keyed by no 10001-10022 (c_id 20001-20022, clear of the settings' c_id); no value, so the
-- poster's readers use their own defaults and the campaign is off until the admin sets it.
INSERT INTO "cpconfiginfo" ("c_id", "c_title", "c_ht", "no") VALUES
  (20001, '分享活动开关', NULL, 10001),
  (20002, '分享赠券', NULL, 10002),
  (20003, '分享赠送数量', NULL, 10003),
  (20004, '分享赠送张数', NULL, 10004),
  (20005, '分享券有效天数', NULL, 10005),
  (20006, '扫码赠券', NULL, 10006),
  (20007, '扫码赠送数量', NULL, 10007),
  (20008, '扫码赠送张数', NULL, 10008),
  (20009, '扫码券有效天数', NULL, 10009),
  (20010, '海报底图', NULL, 10010),
  (20011, '二维码宽', NULL, 10011),
  (20012, '二维码X', NULL, 10012),
  (20013, '二维码Y', NULL, 10013),
  (20014, '说明', NULL, 10014),
  (20015, '显示头像', NULL, 10015),
  (20016, '头像宽', NULL, 10016),
  (20017, '头像X', NULL, 10017),
  (20018, '头像Y', NULL, 10018),
  (20019, '显示昵称', NULL, 10019),
  (20020, '昵称字号', NULL, 10020),
  (20021, '昵称X', NULL, 10021),
  (20022, '昵称Y', NULL, 10022);
-- The quick-print help, disclaimer and about texts that KuaiYin/HelperSet shows and
-- HelperSet_Action updates (it only updates rows that exist).
INSERT INTO "cpconfiginfo" ("c_id", "c_title", "c_ht", "no") VALUES
  (10016, '快印帮助', '', 0),
  (10017, '快印免责声明', '', 0),
  (10018, '快印关于我们', '', 0);
