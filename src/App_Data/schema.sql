-- The master database: one table for each store manager (dataObj).
CREATE TABLE Accounts (
  accountName TEXT PRIMARY KEY,
  accountId INTEGER NOT NULL,
  deployAccountId INTEGER,
  languageId SMALLINT NOT NULL DEFAULT 1,
  dbe SMALLINT NOT NULL DEFAULT 0,
  dbs SMALLINT NOT NULL DEFAULT 0,
  companyName TEXT,
  trial BOOLEAN NOT NULL DEFAULT 0,
  timeAttendance BOOLEAN NOT NULL DEFAULT 0,
  status SMALLINT NOT NULL DEFAULT 1,
  downtimeResource BOOLEAN NOT NULL DEFAULT 0,
  api TEXT,
  host TEXT,
  schema TEXT
);

CREATE TABLE Databases (
  dbName TEXT PRIMARY KEY,
  accountName TEXT,
  dbs SMALLINT NOT NULL DEFAULT 0,
  host TEXT,
  schema TEXT,
  status SMALLINT NOT NULL DEFAULT 1
);

CREATE TABLE Registration (
  recordId INTEGER PRIMARY KEY AUTOINCREMENT,
  firstName TEXT,
  lastName TEXT,
  accountName TEXT,
  companyName TEXT,
  phoneNumber TEXT,
  email TEXT
);

CREATE TABLE Identifier (
  userName TEXT PRIMARY KEY,
  password TEXT,
  blackListed BOOLEAN,
  passwordLastSet DATETIME,
  passwordExpiresAt DATETIME,
  forcePasswordReset BOOLEAN NOT NULL DEFAULT 0,
  passwordExpiryDays INTEGER
);

CREATE TABLE SecretKey (
  userName TEXT PRIMARY KEY,
  secretKey TEXT NOT NULL
);

CREATE TABLE IdentityVerification (
  username TEXT NOT NULL,
  verificationDevice SMALLINT NOT NULL,
  verificationId TEXT,
  PRIMARY KEY (username, verificationDevice)
);

CREATE TABLE ResetCode (
  userName TEXT PRIMARY KEY,
  code INTEGER NOT NULL,
  validTo DATETIME NOT NULL
);

CREATE TABLE Token (
  id TEXT PRIMARY KEY,
  bl BOOLEAN NOT NULL DEFAULT 0
);

CREATE TABLE SignInLog (
  logId INTEGER PRIMARY KEY AUTOINCREMENT,
  accountId INTEGER NOT NULL,
  userName TEXT,
  signInDT DATETIME NOT NULL,
  app SMALLINT
);

CREATE TABLE ErrorMsg (
  errorId INTEGER NOT NULL,
  languageId SMALLINT NOT NULL,
  errorMsg TEXT NOT NULL,
  PRIMARY KEY (errorId, languageId)
);

INSERT INTO ErrorMsg (errorId, languageId, errorMsg) VALUES
  (100, 1, 'The service is in maintenance mode, try again later'),
  (101, 1, 'The account is inactive'),
  (103, 1, 'Invalid username or password'),
  (104, 1, 'Invalid session user id'),
  (105, 1, 'Invalid session account id'),
  (111, 1, 'The username is black listed'),
  (301, 1, 'The user is inactive'),
  (307, 1, 'Unknown token'),
  (308, 1, 'The token is black listed'),
  (309, 1, 'Unknown refresh token'),
  (404, 1, 'The username does not exist'),
  (406, 1, 'Only a super user can delete users'),
  (407, 1, 'Only the user can delete this user'),
  (408, 1, 'The row exists already'),
  (413, 1, 'Invalid email attachment'),
  (416, 1, 'The username can not be changed'),
  (417, 1, 'The username is in use'),
  (418, 1, 'Invalid reset code'),
  (419, 1, 'The reset code has expired');
