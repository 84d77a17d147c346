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
  "a_qiyong" bit NOT NULL DEFAULT 0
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
  "coursetime" nvarchar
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
  "isFreePrint" int NOT NULL DEFAULT 0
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
  "Sort" int NOT NULL DEFAULT 0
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
  "time" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime'))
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
