// The stored procedures of the system database that the add-in calls, each doing what its callers need, over the
// tables of schema.sql. Every list and write is scoped to the client of the calling user (@UserName).
using System.Data;

namespace SqlServerStandIn;

public static class Procedures
{
    private const string Client = "(select clientid from solveren_user where username = @UserName)";

    private const string UserColumns =
        @"u.id as ""ID"", u.username as ""UserName"", u.active as ""Active"", u.rolesid as ""RolesID"", u.name as ""Name"",
          u.email as ""Email"", u.ignorelock as ""IgnoreLock"", u.mysmartscreenid as ""MySmartScreenID"",
          screen.description as ""MySmartScreen"", u.categorycompany as ""CategoryCompany"",
          u.categorydepartment as ""CategoryDepartment"", u.categoryother as ""CategoryOther""";

    private const string Users = " from solveren_user u left join solveren_document screen on screen.id = u.mysmartscreenid ";

    private const string DocumentColumns =
        @"d.id as ""ID"", d.parentid as ""ParentId"", d.published as ""Published"", d.description as ""Description"",
          d.status as ""Status"", d.created as ""Created"", d.createdby as ""CreatedBY"", d.clientid as ""ClientId""";

    private const string UserFields =
        "@Name::text, @RolesID::int, @Email::text, @Active::int, @IgnoreLock::int, @MySmartScreenID::int, @CategoryCompany::text, " +
        "@CategoryDepartment::text, @CategoryOther::text";

    /// <summary>
    /// The sp_columns_managed entry returns fewer columns than SQL Server's own procedure, with no
    /// CHARACTER_OCTET_LENGTH or DATETIME_PRECISION, for example. It also renames only a handful of
    /// the PostgreSQL type names to SQL Server ones, and any other type name passes through
    /// unchanged.
    /// </summary>
    public static readonly Dictionary<string, Func<ProcCall, ProcResult>> All = new(StringComparer.OrdinalIgnoreCase)
    {
        // Users, groups and stored connection logins.
        ["SOLVEREN_uspGetUser"] = c => c.Result(c.Query(
            @"select u.id as ""ID"", u.username as ""UserName"", u.active as ""Active"", u.passwordhash as ""PasswordHash"",
                r.securitylevel as ""roleSecurityLevel"", u.ignorelock as ""IgnoreLock"", coalesce(u.mysmartscreenid, -1) as ""MySmartScreenID"",
                (select max(versionid) from solveren_version) as ""LantaLioDbVersionId"", s.lantaliodblevel as ""GlobalLantaLioDbLevel"",
                s.defaultsmartscreenid as ""GlobalDefaultSmartScreenID"", coalesce(screen.description, '') as ""GlobalDefaultSmartScreen"",
                s.minpasswordlength as ""MinPasswordLength"", s.defaultconnectionid as ""GlobalDefaultConnectionId""
              from solveren_user u join solveren_role r on r.id = u.rolesid
                left join solveren_setting s on s.clientid = u.clientid
                left join solveren_document screen on screen.id = s.defaultsmartscreenid
              where u.username = @UserName")),
        ["SOLVEREN_uspSelectUserWithGroupWhereClient"] = c => c.Result(c.Query(
            "select " + UserColumns + @", coalesce(g.grouptype, -1) as ""GroupType"", g.name as ""GroupName"", g.id as ""GroupID""" + Users +
            " left join solveren_usergroup ug on ug.userid = u.id left join solveren_group g on g.id = ug.groupid" +
            " where u.clientid = " + Client + " order by u.id, g.id")),
        ["SOLVEREN_uspSelectUserWhereClient"] = c => c.Result(c.Query("select " + UserColumns + Users + " where u.clientid = " + Client + " order by u.id")),
        ["SOLVEREN_uspSelectUserWhereClientForWeb"] = c => c.Result(c.Query("select " + UserColumns + Users + " where u.clientid = " + Client + " order by u.id")),
        ["SOLVEREN_uspSelectUserWhereClientAndInGroup"] = c => c.Result(c.Query(
            "select " + UserColumns + Users + " where u.clientid = " + Client +
            " and exists (select 1 from solveren_usergroup ug where ug.userid = u.id and ug.groupid = @GroupID) order by u.id")),
        ["SOLVEREN_uspSelectUserWhereClientAndNotInGroup"] = c => c.Result(c.Query(
            "select " + UserColumns + Users + " where u.clientid = " + Client +
            " and not exists (select 1 from solveren_usergroup ug where ug.userid = u.id and ug.groupid = @GroupID) order by u.id")),
        ["SOLVEREN_uspAddUserToClient"] = c => c.Write(
            "insert into solveren_user (clientid, username, aspnetuserid, name, rolesid, email, active, ignorelock, mysmartscreenid, " +
            "categorycompany, categorydepartment, categoryother, passwordhash) select clientid, @UserName, @AspNetUserID::text, " +
            "@Name::text, @RolesID::int, @Email::text, @Active::int, @IgnoreLock::int, @MySmartScreenID::int, @CategoryCompany::text, " +
            "@CategoryDepartment::text, @CategoryOther::text, coalesce(@PasswordHash::text, '') from solveren_user where username = @ClientUserName"),
        ["SOLVEREN_uspUserClient"] = c => (string)c["CRUDstatus"] == "d"
            ? c.Write("delete from solveren_usergroup where userid = @ID; delete from solveren_connectioncredential where userid = @ID; " +
                      "delete from solveren_documentfavorite where userid = @ID; delete from solveren_user where id = @ID and clientid = " + Client)
            : c.Write("update solveren_user set (name, rolesid, email, active, ignorelock, mysmartscreenid, categorycompany, categorydepartment, " +
                      "categoryother) = (" + UserFields + "), passwordhash = case when coalesce(@PasswordHash::text, '') = '' then passwordhash " +
                      "else @PasswordHash::text end where id = @ID"),
        ["SOLVEREN_uspUserClientUpdatePassword"] = c => c.Write("update solveren_user set passwordhash = @PasswordHash where id = @ID"),
        ["SOLVEREN_uspDeleteAndAddGroupsForUser"] = c =>
        {
            c.Execute("delete from solveren_usergroup ug using solveren_group g where g.id = ug.groupid and g.grouptype = 0 and ug.userid = @UserClientID");
            foreach (DataRow row in c.Table("GroupList").Rows)
            {
                c.Execute("insert into solveren_usergroup (userid, groupid) select @UserClientID, id from solveren_group " +
                          "where id = @Group and clientid = " + Client + " on conflict do nothing", ("Group", row[0]));
            }
            return new ProcResult();
        },
        ["SOLVEREN_uspSetConnectionUserCredentials"] = c => c.Write(
            "insert into solveren_connectioncredential (userid, connectionname, usernamecredential, passwordcredential) " +
            "select id, @ConnectionName, @UserNameCredential::text, @PasswordCredential::text from solveren_user where username = @UserName " +
            "on conflict (userid, connectionname) do update set usernamecredential = excluded.usernamecredential, passwordcredential = excluded.passwordcredential"),
        ["SOLVEREN_uspGetUsersForConnection"] = c => c.Result(c.Query(
            @"select cc.id as ""ID"", u.id as ""UserClientID"", u.username as ""UserName"", cc.connectionname as ""ConnectionName"",
                cc.usernamecredential as ""UserNameCredential""
              from solveren_connectioncredential cc join solveren_user u on u.id = cc.userid
              where cc.connectionname = @ConnectionName and u.clientid = (select clientid from solveren_user where id = @UserClientID) order by u.id")),
        ["SOLVEREN_uspDeleteUserPassword"] = c => c.Write("delete from solveren_connectioncredential where id = @Id::int"),

        // Settings, fusion links, input tags, licence.
        ["SOLVEREN_uspGetSetting"] = c => c.Result(c.Query(
            @"select s.defaultsmartscreenid as ""DefaultSmartScreenID"", s.lantaliodblevel as ""LantaLioDbLevel"",
                s.defaultconnectionid as ""DefaultConnectionId"", s.solverencloudimageuri as ""SolverenCloudImageURI"",
                s.solverencloudimageqs as ""SolverenCloudImageQS"", s.solverencloudimagecontenttype as ""SolverenCloudImageContentType"",
                s.minpasswordlength as ""MinPasswordLength"", s.fusionapikey as ""FusionApiKey""
              from solveren_setting s where s.clientid = " + Client)),
        ["SOLVEREN_uspSetSetting"] = SetSetting,
        ["SOLVEREN_uspGetFusionLink"] = c =>
        {
            var link = c.Query(@"select link as ""Link"" from solveren_fusionlink where fusionintegrationid = @fusionintegrationid");
            if (link.Rows.Count == 1 && c["fusionimage"] is string image)
            {
                var parameters = c.Parameters.Where(p => p.Name.StartsWith("@param", StringComparison.OrdinalIgnoreCase)).Select(p => Uri.EscapeDataString(p.Value?.ToString() ?? ""));
                link.Rows[0][0] = link.Rows[0][0] + "/" + Uri.EscapeDataString(image) + (parameters.Any() ? "?" + string.Join("&", parameters) : "");
            }
            return c.Result(link);
        },
        ["SOLVEREN_uspGetInputTags"] = c => c.Result(c.Query(@"select id as ""ID"", name as ""Name"", description as ""Description"" from solveren_inputtag order by id")),
        ["SOLVEREN_uspSelectInputTag"] = c => c.Result(c.Query(
            @"select t.inputtag as ""InputTag"", t.inputtagidx as ""InputTagIdx"", t.value as ""Value""
              from solveren_userinputtag t join solveren_user u on u.id = t.userid where u.username = @UserName order by t.inputtag, t.inputtagidx")),
        ["SOLVEREN_uspInsertUpdateInputTag"] = c =>
        {
            foreach (DataRow row in c.Table("TableVariable").Rows)
            {
                c.Execute("insert into solveren_userinputtag (userid, inputtag, inputtagidx, value) select id, @Tag, @Index, @Value from solveren_user " +
                          "where username = @UserName on conflict (userid, inputtag, inputtagidx) do update set value = excluded.value",
                    ("Tag", row[0].ToString()), ("Index", Convert.ToInt32(row[1])), ("Value", row[2] is DBNull ? null : row[2].ToString()));
            }
            return new ProcResult();
        },
        ["SOLVEREN_uspGetLicense"] = c => c.Result(c.Query(
            @"select computername as ""ComputerName"", customernumber as ""CustomerNumber"", customerpin as ""CustomerPin"", key as ""Key"" from solveren_license")),
        ["SOLVEREN_uspSetLicense"] = c => c.Write(
            "delete from solveren_license; insert into solveren_license values (@ComputerName::text, @CustomerNumber::text, @CustomerPin::text, @Key::text)"),

        // Accounting objects and info sets.
        ["SOLVEREN_uspSelectAccountingObject"] = c => c.Result(c.Query(AccountingObjects("")), c.Query(AccountingObjectGroups)),
        ["SOLVEREN_uspSelectAccountingObjectWithoutNull"] = c => c.Result(c.Query(AccountingObjects(" and a.parentid is not null")), c.Query(AccountingObjectGroups)),
        ["SOLVEREN_uspAccountingObject"] = c => Crud(c,
            "insert into solveren_accountingobject (clientid, dimid, parentid, description, code) values (" + Client +
            ", @DimId::int, nullif(@SelectedParentID::int, 0), @Description::text, @Code::text) returning id",
            "update solveren_accountingobject set dimid = @DimId::int, parentid = nullif(@SelectedParentID::int, 0), description = @Description::text, " +
            "code = @Code::text where id = @ID and clientid = " + Client + " returning id",
            "delete from solveren_accountingobject where id = @ID and clientid = " + Client + " returning id"),
        // A row per info set and group that may use it (View Permissions).
        ["SOLVEREN_uspSelectInfoSetWhereClient"] = c => c.Result(c.Query(
            @"select i.id as ""ID"", i.name as ""Name"", i.description as ""Description"", i.sql as ""Sql"", i.connectionname as ""ConnectionName"",
                g.id as ""GroupID"", g.name as ""GroupName""
              from solveren_infoset i left join solveren_infosetgroup ig on ig.infosetid = i.id left join solveren_group g on g.id = ig.groupid
              where @SeeAllViews = 1 or i.clientid = " + Client + " order by i.id, g.name")),
        ["SOLVEREN_uspSelectInfoSetByName"] = c => c.Result(c.Query(
            @"select id as ""ID"", name as ""Name"", description as ""Description"", sql as ""Sql"", connectionname as ""ConnectionName""
              from solveren_infoset where name = @ViewName and clientid = " + Client + " order by id")),
        ["SOLVEREN_uspInfoSet"] = c => Crud(c,
            "insert into solveren_infoset (clientid, name, description, sql, connectionname) values (" + Client +
            ", @Name::text, @Description::text, @Sql::text, @ConnectionName::text) returning id",
            "update solveren_infoset set name = @Name::text, description = @Description::text, sql = @Sql::text, connectionname = @ConnectionName::text " +
            "where id = @ID and clientid = " + Client + " returning id",
            "delete from solveren_infoset where id = @ID and clientid = " + Client + " returning id"),

        // Documents and favourites.
        ["SOLVEREN_uspDoc"] = c => (string)c["CRUDstatus"] switch
        {
            "r" => c.Result(c.Query("select " + DocumentColumns + @", d.docbytes as ""DocBytes"" from solveren_document d where d.id = @ID and d.clientid = " + Client)),
            "d" => c.Write("with recursive tree as (select id from solveren_document where id = @ID and clientid = " + Client +
                           " union all select d.id from solveren_document d join tree on d.parentid = tree.id) " +
                           "delete from solveren_document where id in (select id from tree)"),
            _ => Crud(c,
                "insert into solveren_document (parentid, published, description, status, created, createdby, clientid, docbytes) values " +
                "(@DocID::int, 1, @Description::text, coalesce(@Status::text, 'file'), localtimestamp, @UserName, " + Client + ", @DocBytes::bytea) returning id",
                "update solveren_document set description = coalesce(@Description::text, description), docbytes = coalesce(@DocBytes::bytea, docbytes), " +
                "created = localtimestamp where id = @ID and clientid = " + Client + " returning id", null)
        },
        ["SOLVEREN_uspSelectDoc"] = c => c.Result(c.Query(
            "select " + DocumentColumns + " from solveren_document d where d.clientid = " + Client + " and " + Permitted("@SeeAllfiles", "solveren_documentgroup", "documentid", "d.id") +
            " and (@ShowUnderscore::int = 1 or d.description not like '\\_%') order by d.parentid nulls first, d.description", ("ShowUnderscore", 0)),
            c.Query(@"select l.documentid as ""DocumentID"", g.id as ""GroupID"", g.name as ""GroupName"" from solveren_documentgroup l
                join solveren_group g on g.id = l.groupid where g.clientid = " + Client + " order by g.name")),
        ["SOLVEREN_uspSelectDocsForExport"] = c => c.Result(c.Query(
            "with recursive tree as (select id from solveren_document where id = @ID and clientid = " + Client +
            " union all select d.id from solveren_document d join tree on d.parentid = tree.id) select " + DocumentColumns +
            @", d.docbytes as ""DocBytes"" from solveren_document d where d.id in (select id from tree) order by d.id")),
        ["SOLVEREN_uspDocRename"] = c => new ProcResult
        {
            ReturnValue = c.Execute("update solveren_document set description = @Description where id = @ID and clientid = " + Client) == 1 ? 0 : 1
        },
        ["SOLVEREN_uspSelectDocIdFirst"] = c => c.Result(c.Query(
            @"select id as ""ID"" from solveren_document where description = @FileName and clientid = " + Client + " order by id limit 1")),
        ["SOLVEREN_uspSelectDocumentFavorites"] = c => c.Result(c.Query(
            "select " + DocumentColumns + " from solveren_document d join solveren_documentfavorite f on f.documentid = d.id " +
            "join solveren_user u on u.id = f.userid where u.username = @UserName and (@ShowUnderscore::int = 1 or d.description not like '\\_%') " +
            "order by d.description", ("ShowUnderscore", 0))),
        ["SOLVEREN_uspDocumentFavorite"] = c => (string)c["CRUDstatus"] == "d"
            ? c.Write("delete from solveren_documentfavorite f using solveren_user u where u.id = f.userid and u.username = @UserName and f.documentid = @ID")
            : c.Write("insert into solveren_documentfavorite (userid, documentid) select id, @ID from solveren_user where username = @UserName on conflict do nothing"),

        // Trace log.
        ["SOLVEREN_uspSetTraceLogDebug"] = c => c.Write(
            @"insert into solveren_tracelogdebug (""UserName"", ""Description"", ""LogDate"", ""Source"", ""Severity"")
              values (@UserName, @Description, localtimestamp, @Source::text, 0)"),

        // The catalog's columns, which SqlConnection.GetSchema("Columns") asks for; a null restriction matches all.
        ["sp_columns_managed"] = c => c.Result(c.Query(
            @"select table_catalog as ""TABLE_CATALOG"", table_schema as ""TABLE_SCHEMA"", table_name as ""TABLE_NAME"",
                column_name as ""COLUMN_NAME"", ordinal_position as ""ORDINAL_POSITION"", column_default as ""COLUMN_DEFAULT"",
                is_nullable as ""IS_NULLABLE"", case data_type when 'integer' then 'int' when 'text' then 'nvarchar' when 'bytea' then 'varbinary'
                  when 'timestamp without time zone' then 'datetime' when 'numeric' then 'decimal' when 'boolean' then 'bit' else data_type end as ""DATA_TYPE"",
                character_maximum_length as ""CHARACTER_MAXIMUM_LENGTH"", numeric_precision as ""NUMERIC_PRECISION"", numeric_scale as ""NUMERIC_SCALE""
              from information_schema.columns
              where (@Catalog::text is null or table_catalog = @Catalog) and (@Owner::text is null or table_schema = @Owner)
                and (@Table::text is null or table_name = @Table) and (@Column::text is null or column_name = @Column)
              order by table_schema, table_name, ordinal_position")),

        // The trace logs, read or deleted (@CRUDstatus "r" or "d") as the log window filters them; View Permissions; RDI jobs.
        ["SOLVEREN_uspTraceLogRunning"] = c => TraceLog(c, "solveren_tracelogrunning"),
        ["SOLVEREN_uspTraceLogData"] = c => TraceLog(c, "solveren_tracelogdata"),
        ["SOLVEREN_uspTraceLogDebug"] = c => TraceLog(c, "solveren_tracelogdebug"),
        ["SOLVEREN_uspSelectGroupWhereClient"] = c => c.Result(c.Query(
            @"select id as ""ID"", name as ""Name"", description as ""Description"", grouptype as ""GroupType"" from solveren_group where clientid = " + Client + " order by name")),
        ["SOLVEREN_uspDeleteAndAddGroupsForInfoSet"] = c => ReplaceGroups(c, "solveren_infosetgroup", "infosetid", "solveren_infoset", "InfoSetID"),
        ["SOLVEREN_uspRdiJob"] = c => (string)c["CRUDstatus"] == "r"
            ? c.Result(c.Query(
                @"select j.id as ""ID"", j.name as ""Name"", j.documentid as ""DocumentID"", d.description as ""Report"", j.schedule as ""Schedule"", j.active as ""Active""
                  from solveren_rdijob j left join solveren_document d on d.id = j.documentid where j.clientid = " + Client + " order by j.id"))
            : Crud(c,
                "insert into solveren_rdijob (clientid, name, documentid, schedule, active) values (" + Client +
                ", @Name::text, @DocumentID::int, @Schedule::text, @Active::int) returning id",
                "update solveren_rdijob set name = @Name::text, documentid = @DocumentID::int, schedule = @Schedule::text, active = @Active::int " +
                "where id = @ID and clientid = " + Client + " returning id",
                "delete from solveren_rdijob where id = @ID and clientid = " + Client + " returning id"),

        // The Admin menu: groups (a deleted one takes its memberships and permissions), dimensions (a deleted one takes its
        // objects), the groups that may open a document or folder and that may see an accounting object.
        ["SOLVEREN_uspGroup"] = c => Crud(c,
            "insert into solveren_group (clientid, name, description) values (" + Client + ", @Name::text, @Description::text) returning id",
            "update solveren_group set name = @Name::text, description = @Description::text where id = @ID and clientid = " + Client + " returning id",
            string.Concat(new[] { "solveren_usergroup", "solveren_infosetgroup", "solveren_documentgroup", "solveren_accountingobjectgroup" }
                .Select(links => "delete from " + links + " where groupid = (select id from solveren_group where id = @ID and clientid = " + Client + "); ")) +
            "delete from solveren_group where id = @ID and clientid = " + Client + " returning id"),
        ["SOLVEREN_uspSelectDimension"] = c => c.Result(c.Query(@"select id as ""ID"", name as ""Name"" from solveren_dimension where clientid = " + Client + " order by id")),
        ["SOLVEREN_uspDimension"] = c => Crud(c,
            "insert into solveren_dimension (clientid, name) values (" + Client + ", @Name::text) returning id",
            "update solveren_dimension set name = @Name::text where id = @ID and clientid = " + Client + " returning id",
            "delete from solveren_accountingobject where dimid = (select id from solveren_dimension where id = @ID and clientid = " + Client + "); " +
            "delete from solveren_dimension where id = @ID and clientid = " + Client + " returning id"),
        ["SOLVEREN_uspDeleteAndAddGroupsForDoc"] = c => ReplaceGroups(c, "solveren_documentgroup", "documentid", "solveren_document", "DocID"),
        ["SOLVEREN_uspDeleteAndAddGroupsForAccountingObject"] = c => ReplaceGroups(c, "solveren_accountingobjectgroup", "accobjid", "solveren_accountingobject", "AccObjID"),
    };

    /// <summary>
    /// Whether the user may see the row of that id: with @seeAll 1, as an administrator (the role's security level 100) or
    /// through one of the user's groups in the table of links.
    /// </summary>
    private static string Permitted(string seeAll, string links, string column, string id) =>
        "(" + seeAll + " = 1 or exists (select 1 from solveren_user u join solveren_role r on r.id = u.rolesid where u.username = @UserName and r.securitylevel = 100)" +
        " or exists (select 1 from " + links + " l join solveren_usergroup ug on ug.groupid = l.groupid join solveren_user u on u.id = ug.userid" +
        " where l." + column + " = " + id + " and u.username = @UserName))";

    /// <summary>
    /// Replaces the groups linked to the client's row of @idParameter in the owners' table with those of @GroupList.
    /// </summary>
    private static ProcResult ReplaceGroups(ProcCall c, string links, string column, string owners, string idParameter)
    {
        var owner = "(select id from " + owners + " where id = @" + idParameter + " and clientid = " + Client + ")";
        c.Execute("delete from " + links + " where " + column + " = " + owner);
        foreach (DataRow row in c.Table("GroupList").Rows)
        {
            c.Execute("insert into " + links + " (" + column + ", groupid) select " + owner + ", id from solveren_group where id = @Group and clientid = " + Client +
                      " and " + owner + " is not null on conflict do nothing", ("Group", row[0]));
        }
        return new ProcResult();
    }

    /// <summary>
    /// The rows of the client's users that the filter gives, newest first: a source and a user each when not empty,
    /// the days from @DateFrom to @DateTom, at most @Top (0: all); "d" deletes those rows.
    /// </summary>
    private static ProcResult TraceLog(ProcCall c, string table)
    {
        var shown = "from " + table + @" where ""UserName"" in (select username from solveren_user where clientid = " + Client + @")
              and (coalesce(@Source::text, '') = '' or ""Source"" = @Source) and (coalesce(@UserNameFilter::text, '') = '' or ""UserName"" = @UserNameFilter)
              and ""LogDate"" >= @DateFrom::date and ""LogDate"" < @DateTom::date + 1 order by ""LogDate"" desc, ""ID"" desc limit nullif(@Top::int, 0)";
        return (string)c["CRUDstatus"] == "d"
            ? c.Write("delete from " + table + @" where ""ID"" in (select ""ID"" " + shown + ")")
            : c.Result(c.Query(@"select ""ID"", ""UserName"", ""LogDate"", ""Source"", ""Severity"", ""Description"" " + shown));
    }

    private static string AccountingObjects(string condition) =>
        @"select a.id as ""ID"", a.dimid as ""DimID"", a.parentid as ""ParentID"", a.description as ""Description"", a.code as ""Code""
          from solveren_accountingobject a where a.dimid = @DimID and a.clientid = " + Client + " and " +
        Permitted("@SeeAllAccObj", "solveren_accountingobjectgroup", "accobjid", "a.id") + condition + " order by a.id";

    private const string AccountingObjectGroups =
        @"select l.accobjid as ""AccObjID"", g.id as ""GroupID"", g.name as ""GroupName"" from solveren_accountingobjectgroup l
          join solveren_group g on g.id = l.groupid join solveren_accountingobject a on a.id = l.accobjid where a.dimid = @DimID and g.clientid = " + Client + " order by g.name";

    /// <summary>
    /// @CRUDstatus "c" creates, "u" updates, "d" deletes; the return value is the row's id, 0 when there is none.
    /// </summary>
    private static ProcResult Crud(ProcCall c, string create, string update, string delete)
    {
        var status = (string)c["CRUDstatus"];
        var sql = status == "d" ? delete : status == "u" || status == "c" && c["ID"] is int id && id > 0 ? update : create;
        var rows = c.Query(sql).Rows;
        return new ProcResult { ReturnValue = rows.Count > 0 ? Convert.ToInt32(rows[0][0]) : 0, Affected = rows.Count };
    }

    /// <summary>
    /// The settings sent change; the ones a shorter call leaves out stay.
    /// </summary>
    private static ProcResult SetSetting(ProcCall c)
    {
        var columns = new[]
        {
            "DefaultSmartScreenID:int", "LantaLioDbLevel:int", "DefaultConnectionId:int", "SolverenCloudImageURI:text", "SolverenCloudImageQS:text",
            "SolverenCloudImageContentType:text", "MinPasswordLength:int", "FusionApiKey:text"
        }.Where(column => c.Has(column.Split(':')[0])).Select(column => column.Split(':')[0].ToLowerInvariant() + " = @" + column.Replace(":", "::"));
        return c.Write("update solveren_setting set " + string.Join(", ", columns) + " where clientid = " + Client);
    }
}
