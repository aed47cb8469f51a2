-- Stand-in seed for the Connection server's database: the real server can't be had, so this
-- made-up data (two locations, users, classes of service, mail and reports) fills schema.sql.
-- Times are relative to now() so that counts like "in the last 7 days" stay true; the start
-- script reloads this file whenever it starts the server.
-- Object IDs: a0.. location, a1.. user, a2.. call handler, a3.. class of service,
-- a4.. restriction table, a5.. partition, a6.. phone system, a7.. schedule, a8.. mailbox,
-- a9.. mail store, aa.. distribution list, ab.. credential policy, ac.. role, ad.. aging policy,
-- ae.. notification template.

INSERT INTO vw_ServerVersion VALUES ('12.5.1.11900-47', 0);

INSERT INTO vw_Location VALUES
    ('a0000000-0000-4000-8000-000000000001', 'cxn-primary', '127.0.0.1', 1),
    ('a0000000-0000-4000-8000-000000000002', 'cxn-branch', '192.0.2.20', 0);

INSERT INTO vw_Partition VALUES
    ('a5000000-0000-4000-8000-000000000001', 'Main Partition', 'Users at headquarters',
        'a0000000-0000-4000-8000-000000000001'),
    ('a5000000-0000-4000-8000-000000000002', 'Executive Partition', 'Executives',
        'a0000000-0000-4000-8000-000000000001'),
    ('a5000000-0000-4000-8000-000000000003', 'Branch Partition', 'Users at the branch',
        'a0000000-0000-4000-8000-000000000002');

INSERT INTO vw_MediaSwitch VALUES
    ('a6000000-0000-4000-8000-000000000001', 'PhoneSystem', 'a0000000-0000-4000-8000-000000000001'),
    ('a6000000-0000-4000-8000-000000000002', 'Branch PBX', 'a0000000-0000-4000-8000-000000000001');

INSERT INTO vw_RestrictionTable VALUES
    ('a4000000-0000-4000-8000-000000000001', 'Transfer Allowed', 1, 30, 0,
        'a0000000-0000-4000-8000-000000000001'),
    ('a4000000-0000-4000-8000-000000000002', 'Transfer Restricted', 3, 10, 1,
        'a0000000-0000-4000-8000-000000000001');
INSERT INTO vw_RestrictionPattern VALUES
    ('a4000000-0000-4000-8000-000000000001', 0, '9011*', 1),
    ('a4000000-0000-4000-8000-000000000001', 1, '91900???????', 1),
    ('a4000000-0000-4000-8000-000000000001', 2, '*', 0),
    ('a4000000-0000-4000-8000-000000000002', 0, '1???', 0),
    ('a4000000-0000-4000-8000-000000000002', 1, '*', 1);

INSERT INTO vw_COS VALUES
    ('a3000000-0000-4000-8000-000000000001', 'Voice Mail User COS',
        'a0000000-0000-4000-8000-000000000001', 'a4000000-0000-4000-8000-000000000001', 2),
    ('a3000000-0000-4000-8000-000000000002', 'Restricted Secure COS',
        'a0000000-0000-4000-8000-000000000001', 'a4000000-0000-4000-8000-000000000002', 3),
    ('a3000000-0000-4000-8000-000000000003', 'Branch COS',
        'a0000000-0000-4000-8000-000000000002', 'a4000000-0000-4000-8000-000000000001', 1);

INSERT INTO vw_ScheduleSet VALUES
    ('a7000000-0000-4000-8000-000000000001', 'Weekdays', 'a0000000-0000-4000-8000-000000000001'),
    ('a7000000-0000-4000-8000-000000000002', 'All Hours', 'a0000000-0000-4000-8000-000000000001');

INSERT INTO vw_TimeZone VALUES
    (4, '(GMT-08:00) Pacific Time (US & Canada)'),
    (35, '(GMT-05:00) Eastern Time (US & Canada)'),
    (110, '(GMT+01:00) Brussels, Copenhagen, Madrid, Paris');

INSERT INTO vw_Subscriber VALUES
    ('a1000000-0000-4000-8000-000000000001', 'jsmith', 'John', 'Smith', 'John Smith', '1001',
        'a0000000-0000-4000-8000-000000000001', 'a5000000-0000-4000-8000-000000000001',
        'a3000000-0000-4000-8000-000000000001', 'a6000000-0000-4000-8000-000000000001',
        'a2000000-0000-4000-8000-000000000001', 0, '100 Main Street', 'B-1001', 'HQ-A',
        'Springfield', 'Oregon', '97477', 'US', 'Sales', 'E1001', 'mgarcia', 'Account Manager',
        'john.smith@example.com', 'jsmith@cxn-primary.example.com', 'jsmith', 0,
        '7f3c1d2e-4b5a-4c6d-8e9f-0a1b2c3d4e01', 'jsmith', 1, 1, now() - interval '400 days',
        1033, 4, 100, 50, 100, 0, 'SubMenuWelcome', 0, 1, 'jsmith_voicename.wav',
        now() - interval '2 hours'),
    ('a1000000-0000-4000-8000-000000000002', 'mgarcia', 'Maria', 'Garcia', 'Maria Garcia', '1002',
        'a0000000-0000-4000-8000-000000000001', 'a5000000-0000-4000-8000-000000000002',
        'a3000000-0000-4000-8000-000000000002', 'a6000000-0000-4000-8000-000000000002',
        'a2000000-0000-4000-8000-000000000002', 0, '200 Oak Avenue', 'B-1002', 'HQ-B',
        'Springfield', 'Oregon', '97478', 'US', 'Management', 'E1002', 'rjones', 'Sales Director',
        'maria.garcia@example.com', 'mgarcia@cxn-primary.example.com', 'mgarcia', 1,
        '7f3c1d2e-4b5a-4c6d-8e9f-0a1b2c3d4e02', 'maria.garcia', 1, 1, now() - interval '100 days',
        3082, 110, 150, 100, 150, 1, 'SubMenu', 1, 1, 'mgarcia_voicename.wav',
        now() - interval '3 days'),
    ('a1000000-0000-4000-8000-000000000003', 'lchen', 'Li', 'Chen', 'Li Chen', '1003',
        'a0000000-0000-4000-8000-000000000001', 'a5000000-0000-4000-8000-000000000001',
        'a3000000-0000-4000-8000-000000000001', 'a6000000-0000-4000-8000-000000000001',
        'a2000000-0000-4000-8000-000000000003', 0, '12 Pine Road', NULL, 'HQ-A', 'Eugene',
        'Oregon', '97401', 'US', 'Support', 'E1003', 'jsmith', 'Support Engineer',
        'li.chen@example.com', 'lchen@cxn-primary.example.com', NULL, 0, NULL, NULL, 0, 1,
        now() - interval '10 days', 1033, 35, 100, 25, 100, 0, 'SubMenuWelcome', 1, 1, NULL, NULL),
    ('a1000000-0000-4000-8000-000000000004', 'adubois', 'Anne', 'Dubois', 'Anne Dubois', '1004',
        'a0000000-0000-4000-8000-000000000001', 'a5000000-0000-4000-8000-000000000001',
        'a3000000-0000-4000-8000-000000000001', 'a6000000-0000-4000-8000-000000000002',
        'a2000000-0000-4000-8000-000000000004', 0, '3 Rue Centrale', 'B-1004', 'HQ-C', 'Salem',
        'Oregon', '97301', 'FR', 'Finance', 'E1004', 'mgarcia', 'Controller',
        'anne.dubois@example.com', 'adubois@cxn-primary.example.com', 'adubois', 0, NULL, NULL, 0,
        0, now() - interval '200 days', 1036, 110, 100, 50, 100, 0, 'SubMenu', 0, 0, NULL,
        now() - interval '40 days'),
    ('a1000000-0000-4000-8000-000000000006', 'vmtemplate', NULL, NULL, 'Voice Mail User Template',
        NULL, 'a0000000-0000-4000-8000-000000000001', 'a5000000-0000-4000-8000-000000000001',
        'a3000000-0000-4000-8000-000000000001', 'a6000000-0000-4000-8000-000000000001',
        'a2000000-0000-4000-8000-000000000006', 1, NULL, NULL, NULL, NULL, NULL, NULL, 'US', NULL,
        NULL, NULL, NULL, NULL, NULL, NULL, 0, NULL, NULL, 0, 0, now() - interval '500 days', 1033,
        4, 100, 50, 100, 0, 'SubMenuWelcome', 1, 1, NULL, NULL);

-- every local user, plus one user homed at the branch location
INSERT INTO vw_GlobalUser SELECT ObjectID, Alias, FirstName, LastName, DisplayName, DTMFAccessID,
    LocationObjectID, PartitionObjectID, IsTemplate FROM vw_Subscriber;
INSERT INTO vw_GlobalUser VALUES ('a1000000-0000-4000-8000-000000000005', 'ktanaka', 'Kenji',
    'Tanaka', 'Kenji Tanaka', '2001', 'a0000000-0000-4000-8000-000000000002',
    'a5000000-0000-4000-8000-000000000003', 0);

INSERT INTO vw_DTMFAccessID SELECT DTMFAccessID, 0, PartitionObjectID, ObjectID FROM vw_GlobalUser
    WHERE DTMFAccessID IS NOT NULL;
INSERT INTO vw_DTMFAccessID VALUES
    ('5031001', 1, 'a5000000-0000-4000-8000-000000000001', 'a1000000-0000-4000-8000-000000000001'),
    ('8001', 2, 'a5000000-0000-4000-8000-000000000002', 'a1000000-0000-4000-8000-000000000001');

INSERT INTO vw_SubscriberTimeLastCall SELECT ObjectID, TimeLastCall FROM vw_Subscriber;

-- call handlers: one per local user, plus two system handlers
INSERT INTO vw_CallHandler SELECT CallHandlerObjectID, DisplayName, LocationObjectID, 1,
    CASE WHEN Alias = 'mgarcia' THEN 120 ELSE 300 END, CASE WHEN Alias = 'jsmith' THEN 1 ELSE 0 END,
    CASE WHEN Alias = 'mgarcia' THEN 'a7000000-0000-4000-8000-000000000002'
        ELSE 'a7000000-0000-4000-8000-000000000001' END,
    CASE WHEN Alias = 'mgarcia' THEN 1 ELSE 0 END FROM vw_Subscriber;
INSERT INTO vw_CallHandler VALUES
    ('a2000000-0000-4000-8000-000000000010', 'Operator', 'a0000000-0000-4000-8000-000000000001', 0,
        300, 0, 'a7000000-0000-4000-8000-000000000002', 0),
    ('a2000000-0000-4000-8000-000000000011', 'Opening Greeting',
        'a0000000-0000-4000-8000-000000000001', 0, 300, 0, 'a7000000-0000-4000-8000-000000000002', 0);

-- action codes: 0 ignore, 1 hang up, 2 go to, 3 error, 4 take message, 5 skip greeting,
-- 6 restart greeting, 7 transfer to alternate contact number, 8 route from next rule
INSERT INTO vw_Greeting SELECT s.CallHandlerObjectID, g.GreetingType, g.PlayWhat, g.TimeExpires,
    g.Action, g.Conversation, g.Target
FROM vw_Subscriber s CROSS JOIN (VALUES
    ('Alternate', 1, now() - interval '30 days', 4, NULL, NULL),
    ('Busy', 0, NULL, 2, 'PHTransfer', 'a2000000-0000-4000-8000-000000000010'),
    ('Closed', 2, NULL, 1, NULL, NULL),
    ('Error', 0, NULL, 2, 'PHGreeting', 'a2000000-0000-4000-8000-000000000011'),
    ('Holiday', 0, now() - interval '1 day', 4, NULL, NULL),
    ('Internal', 1, now() + interval '7 days', 5, NULL, NULL),
    ('Standard', 1, NULL, 4, NULL, NULL))
    AS g (GreetingType, PlayWhat, TimeExpires, Action, Conversation, Target);

INSERT INTO vw_TransferOption SELECT s.CallHandlerObjectID, t.OptionType,
    CASE WHEN t.OptionType = 'Alternate' THEN '4085550' || s.DTMFAccessID ELSE s.DTMFAccessID END,
    t.TransferType, t.Rings, t.HoldingMode
FROM vw_Subscriber s CROSS JOIN (VALUES
    ('Alternate', 0, 6, 2), ('Off Hours', 0, 4, 0), ('Standard', 1, 4, 1))
    AS t (OptionType, TransferType, Rings, HoldingMode);

INSERT INTO vw_MenuEntry SELECT md5(s.CallHandlerObjectID || k.Key)::uuid::text,
    s.CallHandlerObjectID, k.Key, k.Action, k.Conversation,
    CASE WHEN k.Key = '2' THEN (SELECT CallHandlerObjectID FROM vw_Subscriber WHERE Alias = 'mgarcia')
        ELSE k.Target END
FROM vw_Subscriber s CROSS JOIN (VALUES
    ('0', 2, 'PHTransfer', 'a2000000-0000-4000-8000-000000000010'), ('1', 0, NULL, NULL),
    ('2', 2, 'PHTransfer', NULL), ('3', 0, NULL, NULL), ('4', 0, NULL, NULL),
    ('5', 0, NULL, NULL), ('6', 0, NULL, NULL), ('7', 1, NULL, NULL), ('8', 3, NULL, NULL),
    ('9', 2, 'PHGreeting', 'a2000000-0000-4000-8000-000000000011'),
    ('*', 2, 'SubSignIn', NULL), ('#', 5, NULL, NULL))
    AS k (Key, Action, Conversation, Target);

INSERT INTO vw_MessageHandler SELECT ObjectID, 0, CASE WHEN Alias = 'mgarcia' THEN 2 ELSE 1 END,
    1, CASE WHEN Alias = 'lchen' THEN 0 ELSE 1 END, EmailAddress FROM vw_Subscriber;

-- mail store and mailboxes (one store, so the program uses the name UnityMbxDb1)
INSERT INTO vw_MailboxStoreMap VALUES ('a9000000-0000-4000-8000-000000000001',
    'Unity Messaging Database - 1', 'UnityMbxDb1');
INSERT INTO vw_Mailbox SELECT ObjectID, 'a8' || substr(ObjectID, 3),
    'a9000000-0000-4000-8000-000000000001' FROM vw_Subscriber;
INSERT INTO tbl_MessageAgingPolicy VALUES
    ('ad000000-0000-4000-8000-000000000001', 'Default Aging Policy'),
    ('ad000000-0000-4000-8000-000000000002', 'Do Not Age Messages');
INSERT INTO unitymbxdb1.tbl_Mailbox SELECT MailboxID,
    CASE WHEN u.Alias = 'mgarcia' THEN 'ad000000-0000-4000-8000-000000000002'
        ELSE 'ad000000-0000-4000-8000-000000000001' END,
    CASE WHEN u.Alias = 'adubois' THEN 0 ELSE 1 END, 1, CASE WHEN u.Alias = 'jsmith' THEN 1 ELSE 0 END,
    CASE u.Alias WHEN 'jsmith' THEN 1843200 WHEN 'mgarcia' THEN 262144 ELSE 0 END
FROM vw_Mailbox m JOIN vw_Subscriber u ON u.ObjectID = m.UserObjectID;

-- messages: (mailbox, subject, age, seen, deleted, secure)
INSERT INTO unitymbxdb1.vw_Message SELECT m.MailboxID, x.Subject, now() - x.Age, x.Seen,
    x.Deleted, x.Secure
FROM vw_Mailbox m JOIN vw_Subscriber u ON u.ObjectID = m.UserObjectID JOIN (VALUES
    ('jsmith', 'Call back about the order', interval '2 hours', 0, 0, 0),
    ('jsmith', 'Contract terms', interval '3 days', 0, 0, 1),
    ('jsmith', 'Lunch on Friday', interval '10 days', 0, 0, 0),
    ('jsmith', 'Quarterly numbers', interval '45 days', 0, 0, 0),
    ('jsmith', 'Old voice message', interval '70 days', 0, 0, 0),
    ('jsmith', 'Meeting moved', interval '1 day', 1, 0, 0),
    ('jsmith', 'Salary review', interval '8 days', 1, 0, 1),
    ('jsmith', 'Welcome back', interval '35 days', 1, 0, 0),
    ('jsmith', 'Holiday plans', interval '65 days', 1, 0, 0),
    ('jsmith', 'Wrong number', interval '5 days', 1, 1, 0),
    ('mgarcia', 'Board meeting', interval '1 hour', 0, 0, 0),
    ('mgarcia', 'Budget', interval '2 days', 1, 0, 1),
    ('lchen', 'Ticket 4711', interval '3 days', 0, 0, 0))
    AS x (Alias, Subject, Age, Seen, Deleted, Secure) ON x.Alias = u.Alias;

-- public distribution lists
INSERT INTO vw_DistributionList VALUES
    ('aa000000-0000-4000-8000-000000000001', 'allvoicemailusers', 'All Voice Mail Users', '9900',
        'a0000000-0000-4000-8000-000000000001'),
    ('aa000000-0000-4000-8000-000000000002', 'salesteam', 'Sales Team', '9901',
        'a0000000-0000-4000-8000-000000000001'),
    ('aa000000-0000-4000-8000-000000000003', 'branchstaff', 'Branch Staff', '9902',
        'a0000000-0000-4000-8000-000000000002');
INSERT INTO vw_DistributionListMember SELECT 'aa000000-0000-4000-8000-000000000001', ObjectID
    FROM vw_GlobalUser WHERE IsTemplate = 0;
INSERT INTO vw_DistributionListMember VALUES
    ('aa000000-0000-4000-8000-000000000002', 'a1000000-0000-4000-8000-000000000001'),
    ('aa000000-0000-4000-8000-000000000002', 'a1000000-0000-4000-8000-000000000004'),
    ('aa000000-0000-4000-8000-000000000003', 'a1000000-0000-4000-8000-000000000005');

-- credentials: a 32 character value reads as MD5, any other length as SHA1
INSERT INTO vw_CredentialPolicy VALUES
    ('ab000000-0000-4000-8000-000000000001', 'Default Voice Mail PIN Policy', 90),
    ('ab000000-0000-4000-8000-000000000002', 'Default Web Password Policy', 180);
INSERT INTO vw_Credential SELECT u.ObjectID, 3, 'ab000000-0000-4000-8000-000000000002',
    CASE WHEN u.Alias = 'lchen' THEN md5(u.Alias) ELSE left(md5(u.Alias) || md5(u.ObjectID), 40) END,
    CASE WHEN u.Alias = 'lchen' THEN 3 ELSE 4 END, now() - interval '10 days', 0, 0, NULL
FROM vw_Subscriber u;
INSERT INTO vw_Credential SELECT u.ObjectID, 4, 'ab000000-0000-4000-8000-000000000001',
    CASE WHEN u.Alias = 'mgarcia' THEN left(md5(u.ObjectID) || md5(u.Alias), 40)
        ELSE md5(u.ObjectID) END,
    CASE WHEN u.Alias = 'mgarcia' THEN 4 ELSE 3 END,
    now() - CASE WHEN u.Alias = 'adubois' THEN interval '100 days' ELSE interval '30 days' END,
    CASE WHEN u.Alias = 'mgarcia' THEN 1 ELSE 0 END, CASE WHEN u.Alias = 'lchen' THEN 1 ELSE 0 END,
    CASE WHEN u.Alias = 'mgarcia' THEN now() + interval '1 day' END
FROM vw_Subscriber u;

-- notification devices: the six base ones for every user, and 'Other' ones for two users
INSERT INTO vw_NotificationTemplate VALUES
    ('ae000000-0000-4000-8000-000000000001', 'Default HTML Template'),
    ('ae000000-0000-4000-8000-000000000002', 'Missed Call Template');
INSERT INTO vw_NotificationDevice SELECT u.ObjectID, d.DeviceName, d.DeviceName, d.Type, d.Active,
    CASE d.DeviceName WHEN 'Work Phone' THEN u.DTMFAccessID
        WHEN 'Mobile Phone' THEN '50355501' || right(u.ObjectID, 2) END,
    CASE WHEN d.Type IN (3, 5) THEN u.EmailAddress END, NULL,
    CASE WHEN d.Type = 5 THEN u.DTMFAccessID END,
    CASE WHEN d.Type = 5 THEN 'ae000000-0000-4000-8000-000000000001' END
FROM vw_Subscriber u CROSS JOIN (VALUES ('Home Phone', 1, 0), ('Work Phone', 1, 1),
    ('Pager', 2, 0), ('Mobile Phone', 1, 1), ('SMTP', 3, 0), ('HTML', 5, 1))
    AS d (DeviceName, Type, Active);
UPDATE vw_NotificationDevice SET PhoneNumber = '5035559876'
    WHERE DeviceName = 'Pager' AND SubscriberObjectID = 'a1000000-0000-4000-8000-000000000001';
INSERT INTO vw_NotificationDevice VALUES
    ('a1000000-0000-4000-8000-000000000001', 'Other', 'Desk Phone 2', 1, 1, '1099', NULL, NULL,
        NULL, NULL),
    ('a1000000-0000-4000-8000-000000000001', 'Other', 'Backup Email', 3, 0, NULL,
        'jsmith.backup@example.com', NULL, NULL, NULL),
    ('a1000000-0000-4000-8000-000000000001', 'Other', 'Old Pager', 2, 0, '5035551111', NULL, NULL,
        NULL, NULL),
    ('a1000000-0000-4000-8000-000000000001', 'Other', 'Text Alerts', 4, 1, NULL, NULL,
        '5035550142@sms.example.com', NULL, NULL),
    ('a1000000-0000-4000-8000-000000000001', 'Other', 'Missed Calls', 5, 1, NULL,
        'jsmith.alerts@example.com', NULL, '1001', 'ae000000-0000-4000-8000-000000000002'),
    ('a1000000-0000-4000-8000-000000000002', 'Other', 'Assistant SMS', 4, 1, NULL, NULL,
        '5035550177@sms.example.com', NULL, NULL);

INSERT INTO vw_NotificationMWI SELECT u.ObjectID, 'MWI-1', u.DTMFAccessID, 1, s.DisplayName
FROM vw_Subscriber u JOIN vw_MediaSwitch s ON s.ObjectID = u.MediaSwitchObjectID;
INSERT INTO vw_NotificationMWI VALUES
    ('a1000000-0000-4000-8000-000000000001', 'MWI-2', '1101', 1, 'PhoneSystem'),
    ('a1000000-0000-4000-8000-000000000001', 'MWI-3', '1201', 0, 'Branch PBX');

INSERT INTO vw_Role VALUES
    ('ac000000-0000-4000-8000-000000000001', 'System Administrator'),
    ('ac000000-0000-4000-8000-000000000002', 'Help Desk Administrator'),
    ('ac000000-0000-4000-8000-000000000003', 'Greeting Administrator');
INSERT INTO vw_Policy VALUES
    ('a1000000-0000-4000-8000-000000000001', 'ac000000-0000-4000-8000-000000000001'),
    ('a1000000-0000-4000-8000-000000000001', 'ac000000-0000-4000-8000-000000000002'),
    ('a1000000-0000-4000-8000-000000000002', 'ac000000-0000-4000-8000-000000000003');

-- the phone system's user map: jsmith's ID matches, mgarcia's differs
INSERT INTO EndUserAppServerMap VALUES
    ('jsmith', 'a1000000-0000-4000-8000-000000000001'),
    ('mgarcia.old', 'a1000000-0000-4000-8000-000000000002');

-- voice names: a tenth of a second of a 440 Hz tone (8 kHz, 8 bit, mono); mgarcia's is deleted
INSERT INTO tbl_StreamFile SELECT 'jsmith_voicename.wav', decode('52494646' || '44030000'
    || '57415645666d74201000000001000100401f0000401f0000010008006461746120030000'
    || string_agg(lpad(to_hex(128 + round(100 * sin(2 * pi() * i * 440 / 8000))::integer), 2, '0'),
        '' ORDER BY i), 'hex'), 0
FROM generate_series(0, 799) AS i;
INSERT INTO tbl_StreamFile SELECT 'mgarcia_voicename.wav', Contents, 1 FROM tbl_StreamFile;

-- reports: message activity (new voice messages), phone logins, audit log, message events
INSERT INTO unityrptdb.vw_MessageActivity SELECT m.MailboxID, x.Action, 'CuUnityMTA', x.Type,
    now() - x.Age
FROM vw_Mailbox m JOIN vw_Subscriber u ON u.ObjectID = m.UserObjectID JOIN (VALUES
    ('jsmith', 0, 2, interval '3 hours'), ('jsmith', 0, 2, interval '20 hours'),
    ('jsmith', 0, 2, interval '3 days'), ('jsmith', 0, 2, interval '10 days'),
    ('jsmith', 0, 1, interval '1 hour'), ('jsmith', 1, 2, interval '2 hours'),
    ('mgarcia', 0, 2, interval '2 days'))
    AS x (Alias, Action, Type, Age) ON x.Alias = u.Alias;

INSERT INTO unityrptdb.vw_MessageActivityCount SELECT u.ObjectID, now() - x.Age
FROM vw_Subscriber u JOIN (VALUES ('jsmith', interval '1 day'), ('jsmith', interval '2 days'),
    ('jsmith', interval '6 days'), ('jsmith', interval '9 days'), ('mgarcia', interval '1 day'))
    AS x (Alias, Age) ON x.Alias = u.Alias;

INSERT INTO unityrptdb.vw_AuditLog SELECT now() - x.Age, 'IMS', x.Component, 'UnityDirDb', 1,
    'csp_CredentialModify', 'Hack count raised: pUserObjectId=' || u.ObjectID
        || ', pCredentialType=' || x.CredType
FROM vw_Subscriber u JOIN (VALUES
    ('jsmith', 'IMS:ImsIncrementHackCount', 4, interval '1 day'),
    ('jsmith', 'IMS:ImsIncrementHackCount', 4, interval '3 days'),
    ('jsmith', 'IMS:ImsIncrementHackCount', 4, interval '10 days'),
    ('jsmith', 'IMS:ImsIncrementHackCount', 3, interval '2 days'),
    ('jsmith', 'IMS:ImsResetHackCount', 4, interval '1 hour'),
    ('mgarcia', 'IMS:ImsIncrementHackCount', 4, interval '4 hours'))
    AS x (Alias, Component, CredType, Age) ON x.Alias = u.Alias;

INSERT INTO unityrptdb.vw_SubscriberMessage SELECT u.ObjectID, x.EventType, now() - x.Age
FROM vw_Subscriber u JOIN (VALUES ('jsmith', 1, interval '20 days'),
    ('jsmith', 5, interval '100 days'), ('jsmith', 3, interval '5 days'),
    ('mgarcia', 2, interval '70 days'), ('adubois', 4, interval '30 days'))
    AS x (Alias, EventType, Age) ON x.Alias = u.Alias;
