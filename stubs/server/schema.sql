-- Stand-in for the Connection server's database schema: the real server can't be had, so these
-- PostgreSQL tables carry the names of the views the program reads (all names unquoted, so lower
-- case). unitydirdb is the database; unitymbxdb1 (mail store) and unityrptdb (reports) are schemas.
-- Flags are smallint so they read back as 0/1 (the program casts some of them to Int16).

CREATE SCHEMA unitymbxdb1;
CREATE SCHEMA unityrptdb;

CREATE FUNCTION fn_tolower(text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT lower($1)';

-- what the login reads: the server's version and whether it is co-resident
CREATE TABLE vw_ServerVersion (VersionString varchar(40), IsCoRes smallint);

CREATE TABLE vw_Location (ObjectID varchar(40) PRIMARY KEY, DisplayName varchar(100),
    HostAddress varchar(100), IsPrimary smallint);
CREATE TABLE vw_Partition (ObjectID varchar(40) PRIMARY KEY, Name varchar(100),
    Description varchar(100), LocationObjectID varchar(40));
CREATE TABLE vw_MediaSwitch (ObjectID varchar(40) PRIMARY KEY, DisplayName varchar(100),
    LocationObjectID varchar(40));
CREATE TABLE vw_RestrictionTable (ObjectID varchar(40) PRIMARY KEY, DisplayName varchar(100),
    MinDigits integer, MaxDigits integer, DefaultBlocked smallint, LocationObjectID varchar(40));
CREATE TABLE vw_RestrictionPattern (RestrictionTableObjectID varchar(40), SequenceNumber integer,
    NumberPattern varchar(40), Blocked smallint);
CREATE TABLE vw_COS (ObjectID varchar(40) PRIMARY KEY, DisplayName varchar(100),
    LocationObjectID varchar(40), XferRestrictionObjectID varchar(40), RequireSecureMessages integer);
CREATE TABLE vw_ScheduleSet (ObjectID varchar(40) PRIMARY KEY, DisplayName varchar(100),
    LocationObjectID varchar(40));
CREATE TABLE vw_TimeZone (TimeZoneID integer PRIMARY KEY, DisplayName varchar(100));
CREATE TABLE vw_CallHandler (ObjectID varchar(40) PRIMARY KEY, DisplayName varchar(100),
    LocationObjectID varchar(40), IsPrimary smallint, MaxMsgLen integer,
    PlayPostGreetingRecording smallint, ScheduleSetObjectID varchar(40), SendSecureMsg smallint);

-- local users (templates too); vw_GlobalUser holds every user of every location
CREATE TABLE vw_Subscriber (ObjectID varchar(40) PRIMARY KEY, Alias varchar(64),
    FirstName varchar(64), LastName varchar(64), DisplayName varchar(100), DTMFAccessID varchar(40),
    LocationObjectID varchar(40), PartitionObjectID varchar(40), CosObjectID varchar(40),
    MediaSwitchObjectID varchar(40), CallHandlerObjectID varchar(40), IsTemplate smallint,
    Address varchar(100), BillingID varchar(40), Building varchar(64), City varchar(64),
    State varchar(64), PostalCode varchar(20), Country varchar(2), Department varchar(64),
    EmployeeID varchar(40), Manager varchar(64), Title varchar(64), EmailAddress varchar(100),
    SmtpAddress varchar(100), CcmID varchar(64), CcmIdType integer, LdapCcmPkid varchar(40),
    LdapCcmUserId varchar(64), LdapType integer, ListInDirectory smallint, CreationTime timestamp,
    Language integer, TimeZone integer, Speed integer, Volume integer, PromptSpeed integer,
    UseBriefPrompts smallint, ConversationTui varchar(40), IsSetForVmEnrollment smallint,
    UseVui smallint, VoiceName varchar(64), TimeLastCall timestamp);
CREATE TABLE vw_GlobalUser (ObjectID varchar(40) PRIMARY KEY, Alias varchar(64),
    FirstName varchar(64), LastName varchar(64), DisplayName varchar(100), DTMFAccessID varchar(40),
    LocationObjectID varchar(40), PartitionObjectID varchar(40), IsTemplate smallint);
CREATE TABLE vw_DTMFAccessID (DTMFAccessID varchar(40), IDIndex integer,
    PartitionObjectID varchar(40), Parent_SubscriberObjectID varchar(40));
CREATE TABLE vw_SubscriberTimeLastCall (SubscriberObjectID varchar(40), TimeLastCall timestamp);

CREATE TABLE vw_MailboxStoreMap (ObjectID varchar(40) PRIMARY KEY, DisplayName varchar(100),
    MailDatabase varchar(40));
CREATE TABLE vw_Mailbox (UserObjectID varchar(40), MailboxID varchar(40),
    MailboxStoreObjectID varchar(40));
CREATE TABLE tbl_MessageAgingPolicy (ObjectID varchar(40) PRIMARY KEY, DisplayName varchar(100));

CREATE TABLE vw_DistributionList (ObjectID varchar(40) PRIMARY KEY, Alias varchar(64),
    DisplayName varchar(100), DTMFAccessID varchar(40), LocationObjectID varchar(40));
CREATE TABLE vw_DistributionListMember (DistributionListObjectID varchar(40),
    MemberUserObjectID varchar(40));

CREATE TABLE vw_CredentialPolicy (ObjectID varchar(40) PRIMARY KEY, DisplayName varchar(100),
    MaxDays integer);
-- CredentialType 3 = web password, 4 = phone PIN
CREATE TABLE vw_Credential (UserObjectID varchar(40), CredentialType smallint,
    CredentialPolicyObjectID varchar(40), Credentials varchar(100), EncryptionType smallint,
    TimeChanged timestamp, CredMustChange smallint, DoesntExpire smallint, TimeLockout timestamp);

-- one table for all notification devices; the kind views below pick by Type
CREATE TABLE vw_NotificationTemplate (NotificationTemplateID varchar(40),
    NotificationTemplateName varchar(100));
CREATE TABLE vw_NotificationDevice (SubscriberObjectID varchar(40), DeviceName varchar(64),
    DisplayName varchar(100), Type smallint, Active smallint, PhoneNumber varchar(40),
    SmtpAddress varchar(100), RecipientAddress varchar(100), CallbackNumber varchar(40),
    NotificationTemplateID varchar(40));
CREATE VIEW vw_NotificationDeviceConversation AS SELECT * FROM vw_NotificationDevice WHERE Type = 1;
CREATE VIEW vw_NotificationDevicePager AS SELECT * FROM vw_NotificationDevice WHERE Type = 2;
CREATE VIEW vw_NotificationDeviceSMTP AS SELECT * FROM vw_NotificationDevice WHERE Type = 3;
CREATE VIEW vw_NotificationDeviceSMS AS SELECT * FROM vw_NotificationDevice WHERE Type = 4;
CREATE VIEW vw_NotificationDeviceHTML AS SELECT * FROM vw_NotificationDevice WHERE Type = 5;
CREATE TABLE vw_NotificationMWI (SubscriberObjectID varchar(40), DisplayName varchar(40),
    MWIExtension varchar(40), MWIOn smallint, MediaSwitchDisplayName varchar(100));

CREATE TABLE vw_TransferOption (CallHandlerObjectID varchar(40), TransferOptionType varchar(20),
    Extension varchar(40), TransferType smallint, TransferRings integer, TransferHoldingMode smallint);
CREATE TABLE vw_MenuEntry (ObjectID varchar(40), CallHandlerObjectID varchar(40),
    TouchToneKey varchar(1), Action smallint, TargetConversation varchar(40),
    TargetHandlerObjectID varchar(40));
CREATE TABLE vw_Greeting (CallHandlerObjectID varchar(40), GreetingType varchar(20),
    PlayWhat smallint, TimeExpires timestamp, AfterGreeting_Action smallint,
    AfterGreeting_TargetConversation varchar(40), AfterGreeting_TargetHandlerObjectID varchar(40));
CREATE TABLE vw_MessageHandler (SubscriberObjectID varchar(40), FaxAction smallint,
    EmailAction smallint, VoiceMailAction smallint, DeliveryReceiptAction smallint,
    RelayAddress varchar(100));
CREATE TABLE vw_Role (ObjectID varchar(40) PRIMARY KEY, RoleName varchar(64));
CREATE TABLE vw_Policy (UserObjectID varchar(40), RoleObjectID varchar(40));

-- the phone system's user map, read by the AXL stand-in
CREATE TABLE EndUserAppServerMap (fkenduser varchar(64), content varchar(40));
-- recorded stream files (voice names)
CREATE TABLE tbl_StreamFile (StreamFileName varchar(64) PRIMARY KEY, Contents bytea,
    Deleted smallint);

CREATE TABLE unitymbxdb1.tbl_Mailbox (MailboxObjectID varchar(40) PRIMARY KEY,
    AgingPolicyObjectID varchar(40), Send smallint, Receive smallint, Warning smallint,
    ByteSize integer);
CREATE VIEW unitymbxdb1.vw_Mailbox AS SELECT * FROM unitymbxdb1.tbl_Mailbox;
CREATE TABLE unitymbxdb1.vw_Message (MailboxObjectID varchar(40), Subject varchar(100),
    ArrivalTime timestamp, Seen smallint, Deleted smallint, Secure smallint);

CREATE TABLE unityrptdb.vw_MessageActivity (MailboxObjectID varchar(40), Action smallint,
    AuditName varchar(40), Type smallint, CreatedDateTime timestamp);
CREATE TABLE unityrptdb.vw_MessageActivityCount (SubscriberObjectID varchar(40),
    LoginDateTime timestamp);
CREATE TABLE unityrptdb.vw_AuditLog (Date timestamp, Alias varchar(64), Component varchar(64),
    Database varchar(40), Event integer, Source varchar(64), Text text);
CREATE TABLE unityrptdb.vw_SubscriberMessage (SubscriberObjectID varchar(40), EventType smallint,
    CreatedDateTime timestamp);
