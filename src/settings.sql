CREATE TABLE SelectedUsers (ServerName TEXT, UserObjectID TEXT);
CREATE TABLE SelectedSettings (ServerName TEXT, SelectedSettingIDs TEXT);
CREATE TABLE EmailNotification (SMTPServer TEXT, SMTPLogin TEXT, SMTPPassword TEXT, SMTPPort INT, Subject TEXT, FromAddress TEXT, ToAddress TEXT, EmailNotificationEnabled YESNO, UseSsl YESNO);
CREATE TABLE ServerLogins (ServerName TEXT PRIMARY KEY, LoginName TEXT, LoginPassword TEXT);
