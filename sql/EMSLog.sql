-- EMSLog schema: EMSAccess holds the month log tables, which EMSLog creates itself,
-- and DC_IsHaveTable; EMSSet holds the users, roles and log types that logs are named from.
create database EMSAccess;
go
use EMSAccess;
go
create procedure DC_IsHaveTable @TableName varchar(50) as select count(*) from sysobjects where xtype = 'U' and name = @TableName;
go
create database EMSSet;
go
use EMSSet;
go
create table SC_Role(RoleID int not null primary key, RoleName nvarchar(50) not null);
create table SC_User(UserID int not null primary key, UserName nvarchar(50) not null, RoleID int not null, IsDelete int not null default 0);
create table LogType(TypeID int not null primary key, TypeName nvarchar(50) not null);
insert into LogType(TypeID, TypeName) values (1, N'登录');
insert into LogType(TypeID, TypeName) values (2, N'退出');
insert into LogType(TypeID, TypeName) values (3, N'增加');
insert into LogType(TypeID, TypeName) values (4, N'删除');
insert into LogType(TypeID, TypeName) values (5, N'查询');
insert into LogType(TypeID, TypeName) values (6, N'修改');
insert into LogType(TypeID, TypeName) values (7, N'启动服务');
insert into LogType(TypeID, TypeName) values (8, N'关闭服务');
insert into LogType(TypeID, TypeName) values (9, N'其它操作');
go
