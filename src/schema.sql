set client_min_messages = warning;
create table if not exists bscDataBill (iFormID varchar(50) primary key, sBillType varchar(100) not null default '', sExcelTemplate varchar(200) not null default '');
create table if not exists bscChildTables (iFormID varchar(50) not null references bscDataBill, sTableName varchar(100) not null, sExcelTemplate varchar(200) not null default '', primary key (iFormID, sTableName));
