-- The service's tables. Loaded by ./start on every run: each statement leaves an existing table as it is.

CREATE TABLE IF NOT EXISTS account (
    id char(32) PRIMARY KEY,              -- GUID in "N" form
    email text,                           -- the installation GUID ("N") while unverified
    passwordHash text,                    -- Base64 salt ':' Base64 PBKDF2 hash
    firstName text,
    lastName text,
    postalCode text,
    genderID int,
    birthday date,
    doesLikeBook boolean NOT NULL DEFAULT FALSE,
    doesLikeCard boolean NOT NULL DEFAULT FALSE,
    doesLikeCalendar boolean NOT NULL DEFAULT FALSE,
    doesLikePoster boolean NOT NULL DEFAULT FALSE,
    doesLikePrint boolean NOT NULL DEFAULT FALSE,
    doesLikeCanvas boolean NOT NULL DEFAULT FALSE,
    doesLikePanel boolean NOT NULL DEFAULT FALSE,
    isVerified boolean NOT NULL DEFAULT FALSE,
    installationID char(32),
    siteID text,
    ipAddress text,
    isTest boolean NOT NULL DEFAULT FALSE,
    emailSignup int,
    initialProduct smallint,
    roleActionID int,
    source text,
    brandID int,
    specialOps int NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS emailSignup (
    accountID char(32) NOT NULL REFERENCES account (id),
    emailAddress text NOT NULL,
    ipAddress text,
    created timestamp NOT NULL DEFAULT now()
);

CREATE TABLE IF NOT EXISTS xmlSettings (
    accountID char(32) NOT NULL REFERENCES account (id),
    settingsName text NOT NULL,
    xml text NOT NULL,
    PRIMARY KEY (accountID, settingsName)
);

CREATE TABLE IF NOT EXISTS shoppingCartItem (
    id bigserial PRIMARY KEY,
    accountID char(32) NOT NULL REFERENCES account (id),
    projectID bigint,
    shoppingCartTypeID smallint
);
