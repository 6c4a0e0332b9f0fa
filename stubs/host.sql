-- Stand-in for the DotNetNuke host's tables that the module's SQL joins (modules with their
-- portal, module settings) and for the BabelFish translation store's strings table.
CREATE TABLE IF NOT EXISTS modules (
    moduleid       int PRIMARY KEY,
    portalid       int NOT NULL,
    tabid          int NOT NULL,
    tabmoduleid    int NOT NULL,
    definitionname text NOT NULL,
    foldername     text NOT NULL
);

CREATE TABLE IF NOT EXISTS modulesettings (
    moduleid     int NOT NULL REFERENCES modules ON DELETE CASCADE,
    settingname  text NOT NULL,
    settingvalue text,
    PRIMARY KEY (moduleid, settingname)
);

CREATE TABLE IF NOT EXISTS babelfish (
    portalid   int NOT NULL,
    locale     text NOT NULL,
    qualifier  text NOT NULL,
    stringkey  text NOT NULL,
    stringtext text,
    PRIMARY KEY (portalid, locale, qualifier, stringkey)
);
