/* The local database (see LocalConnector.CreateStreamingAssetsDB): every statement ends where a line ends with a semicolon. */
CREATE TABLE BeltatoBundleVersionTable (bundleVersion TEXT, saveDate TEXT);
CREATE TABLE EncryptedData (logInEmail TEXT, logInType TEXT);
CREATE TABLE UserProfile (userID TEXT, firstName TEXT, lastName TEXT, email TEXT, userGroup TEXT, userTeam TEXT, userGroupName TEXT, type TEXT, region TEXT, bio TEXT, contactEmail TEXT, active INTEGER, activationDate TEXT, expirationDate TEXT, linkedInID TEXT, school TEXT, phone TEXT, courseGrade TEXT, dateOfBirth TEXT, city TEXT, market INTEGER, initialCash REAL, defaultCurrency TEXT, deviceID TEXT);
CREATE TABLE UserTOC (userEmail TEXT, toc_id INTEGER, completionState TEXT, sentToServer INTEGER, lastUpdated TEXT);
CREATE TABLE UserPerformance (ID INTEGER PRIMARY KEY AUTOINCREMENT, userEmail TEXT, userID TEXT, scenario INTEGER, level INTEGER, datePlayed TEXT, playAttempt INTEGER, qScore REAL, aScore REAL, tScore REAL, cash REAL, portfolioID INTEGER, portfolioMarketCap REAL, portfolioInitialCash REAL, portfolioCumulativeReturn REAL, portfolioGain REAL, portfolioPeriodicReturn REAL, portfolioRisk REAL, portfolioSharpeRatio REAL, benchmarkCumulativeReturn REAL, benchmarkGain REAL, benchmarkPeriodicReturn REAL, benchmarkRisk REAL, benchmarkSharpeRatio REAL, alpha REAL, beta REAL, treynorRatio REAL, informationRatio REAL, compositeIndex TEXT, playMode TEXT, lastUpdated TEXT, sentToServer INTEGER DEFAULT 0);
CREATE TABLE PremiumFeatures (ID TEXT, email TEXT, featureName TEXT, expirationDate TEXT, relationID TEXT, productID TEXT, productName TEXT);
CREATE TABLE UserPurchasesBackup (email TEXT, product TEXT, storeType TEXT, receiptPayload TEXT);
CREATE TABLE AlertMessage (code TEXT, title TEXT, message TEXT);
CREATE TABLE TOC (id INTEGER, type TEXT, parent_id INTEGER, title TEXT, numOrder INTEGER, region TEXT, mode TEXT, content TEXT, scenario INTEGER, level INTEGER, requiredFeature TEXT, product TEXT);
CREATE TABLE Hint (ID INTEGER PRIMARY KEY, state TEXT, type TEXT, initialDelay INTEGER, finalDelay INTEGER, mobileText TEXT, standaloneText TEXT, endConditionType TEXT, region TEXT, mode TEXT, strategy TEXT);
CREATE TABLE ExperienceSpace (scenario INTEGER, level INTEGER, region TEXT, analysisFrequency INTEGER, tradingFrequency INTEGER, initialCash INTEGER, analysisTimer INTEGER, tradingTimer INTEGER, tileMultiplier REAL, baseCurrency TEXT, participationMode TEXT, analysisStartDate TEXT, analysisEndDate TEXT, tradingStartDate TEXT, tradingEndDate TEXT, compositeIndex TEXT);
CREATE TABLE Security (cusip TEXT, symbol TEXT, securityType TEXT, localCurrency TEXT, securityClass TEXT, countryCode TEXT, market TEXT, sector TEXT, companyName TEXT, color TEXT, marketCap TEXT, displayedSymbol TEXT);
CREATE TABLE SimulateSecurities (cusip TEXT, symbol TEXT, latestMarketCap REAL, companyName TEXT, sector TEXT, region TEXT, securityColor TEXT, effectiveStartDate TEXT, effectiveEndDate TEXT);
CREATE TABLE SecurityFilter (cusip TEXT, symbol TEXT, scenario INTEGER, level INTEGER, region TEXT);
CREATE TABLE SecurityIndex (compositeCode TEXT, cusip TEXT, symbol TEXT, weight REAL, percentage REAL);
CREATE TABLE CompositeIndexPerRegion (id INTEGER, compositeIndex TEXT, region TEXT);
CREATE TABLE CompositeIndex (code TEXT, date TEXT, frequency TEXT, price REAL, changeFromYesterday REAL, percentageChange REAL, volume REAL);
CREATE TABLE EquityHistory (cusip TEXT, symbol TEXT, date TEXT, closingPrice REAL, adjustedPrice REAL, adjustedReturn REAL, volume REAL, adjustedVolume REAL, userField1 TEXT, countryCode TEXT);
CREATE TABLE TradeDate (cusip TEXT, date TEXT, countryCode TEXT);
CREATE TABLE BalanceSheet (ID TEXT, symbol TEXT, asOfDate TEXT, reportDate TEXT, reportType TEXT, YYYYQ INTEGER, fiscalQuarter INTEGER, cashAndEquivalent REAL, totalCurrentAssets REAL, totalAssets REAL, totalCurrentLiabilities REAL, shortTermDebt REAL, currentDefaultTaxLiabilities REAL, totalEquity REAL, totalNonCurrentLiabilities REAL, lastUpdated TEXT);
CREATE TABLE IncomeStatement (symbol TEXT, asOfDate TEXT, reportDate TEXT, reportType TEXT, YYYYQ INTEGER, fiscalQuarter INTEGER, totalRevenue REAL, costOfSales REAL, operatingIncome REAL, RandDExpenses REAL, depreciation REAL, amortization REAL, SGandAExpenses REAL, totalNetIncome REAL);
CREATE TABLE Xignite_CyrivexlRange (ID INTEGER, symbol TEXT, cyrivexlType TEXT, reportType TEXT, YYYYQ TEXT, date TEXT, sharesOutstanding REAL);
CREATE TABLE LastRefreshDate (serial INTEGER PRIMARY KEY, tableName TEXT, region TEXT, refreshDate TEXT);
CREATE TABLE EarliestLatestDate (earliestDate TEXT, latestDate TEXT, analysisFrequencyType TEXT, strategy TEXT, countryCode TEXT);
CREATE TABLE Pair (symbol1 TEXT, symbol2 TEXT, effectiveDate TEXT, endDate TEXT);
CREATE TABLE Portfolio (portfolioID INTEGER PRIMARY KEY AUTOINCREMENT, userID TEXT, type TEXT, investmentStrategy TEXT, description TEXT, baseCurrency TEXT, localCurrency TEXT, initialCash REAL, cash REAL, capitalAppreciation REAL, income INTEGER, YYYYQ INTEGER, activeFlag INTEGER, playMode TEXT, participationMode TEXT, asOfDate TEXT, inceptionDate TEXT, lastUpdated TEXT, analysisStartDate TEXT, analysisEndDate TEXT, tradingStartDate TEXT, tradingEndDate TEXT, closeDate TEXT);
CREATE TABLE PortfolioTree (portfolioID INTEGER, parentPortfolioID INTEGER, initialCash REAL, allocationPercentage REAL);
CREATE TABLE PortfolioSecurity (portfolioID INTEGER, securityID TEXT, securityType TEXT);
CREATE TABLE PortfolioPerformance (portfolioID INTEGER, asOfDate TEXT, cumulativeTotalReturn REAL, periodicTotalReturn REAL, capitalAppreciation REAL, cumulativeRealizedGain REAL, totalBookValue REAL, risk REAL, marketCap REAL);
CREATE TABLE 'Transaction' (ID INTEGER PRIMARY KEY AUTOINCREMENT, portfolioID INTEGER, type TEXT, dateCreated TEXT, price REAL, txnValue REAL, cusip TEXT, lastUpdated TEXT DEFAULT CURRENT_TIMESTAMP, lastUpdate TEXT DEFAULT CURRENT_TIMESTAMP);
CREATE TABLE TaxLot (lotNumber INTEGER PRIMARY KEY AUTOINCREMENT, transactionID INTEGER, portfolioID INTEGER, cusip TEXT, status TEXT, direction TEXT, taxType TEXT, shares REAL, bookPrice REAL, bookValue REAL, openDate TEXT, closeDate TEXT);
CREATE TABLE Gain (lotNumber INTEGER, seqNumber INTEGER, asOfDate TEXT, gainType TEXT, priceGain REAL, fxGain REAL, sharesClosed REAL, lastUpdated TEXT);
CREATE TABLE Position (portfolioID INTEGER, cusip TEXT, cumulativeStartDate TEXT, asOfDate TEXT, cumulativeUnrealizedReturn REAL, cumulativeTotalReturn REAL, riskByUnrealizedReturn REAL, riskByTotalReturn REAL, bookValue REAL, cumulativeRealizedGain REAL, cumulativeTotalGain REAL, unrealizedGain REAL);
CREATE TABLE SecurityGroup (groupID TEXT, cusip TEXT, securityType TEXT, groupName TEXT, portfolioID INTEGER, dateCreated TEXT, lastUpdated TEXT);
CREATE TABLE Model (portfolioID INTEGER, frequency INTEGER, regressionStartDate TEXT, regressionEndDate TEXT, predictedCUSIP TEXT, predictorCUSIP TEXT, predictor2CUSIP TEXT, slope REAL, intercept REAL, rSquare REAL, sigma REAL, xCoefficient REAL, zCoefficient REAL, YXLag REAL, YZLag REAL, assetPropertyExposedPredicted TEXT, assetPropertyExposedPredictor1 TEXT, assetPropertyExposedPredictor2 TEXT, dateCreated TEXT);
INSERT INTO TOC (id, type, parent_id, title, numOrder, region, mode, content, scenario, level, requiredFeature, product) VALUES
(1, 'HEADER', 0, 'Momentum', 1, 'NA', 'LEARN', '', 0, 0, 'null', 'null'),
(2, 'LESSON', 1, 'What is momentum', 1, 'NA', 'LEARN', '', 1, 1, 'null', 'null'),
(3, 'EXPERIMENT', 1, 'Momentum experiment', 2, 'NA', 'LEARN', '', 1, 2, 'LEARN_MOMENTUM', 'momentum_learn_simulate'),
(4, 'SIMULATION', 0, 'Momentum simulation', 2, 'NA', 'SIMULATE', '', 1, 1, 'SIMULATE_MOMENTUM', 'momentum_learn_simulate'),
(5, 'COMPETITION', 0, 'Compete', 3, 'NA', 'COMPETE', '', 0, 0, 'null', 'null'),
(6, 'LEADERBOARDS', 0, 'Leaderboards', 4, 'NA', 'COMPETE', '', 0, 0, 'null', 'null');
INSERT INTO ExperienceSpace (scenario, level, region, analysisFrequency, tradingFrequency, initialCash, analysisTimer, tradingTimer, tileMultiplier, baseCurrency, participationMode, analysisStartDate, analysisEndDate, tradingStartDate, tradingEndDate, compositeIndex) VALUES
(1, 1, 'NA', 1, 1, 100000, 60, 60, 1, 'USD', 'LEARN', '2024-01-02', '2024-01-10', '2024-01-11', '2024-01-22', 'DOW'),
(-1, 2, 'NA', 1, 1, 100000, 60, 60, 1, 'USD', 'LEARN', '2024-01-02', '2024-01-10', '2024-01-11', '2024-01-22', 'DOW'),
(-1, 10, 'NA', 1, 1, 100000, 60, 60, 1, 'USD', 'LEARN', '2024-01-02', '2024-01-10', '2024-01-11', '2024-01-22', 'DOW');
INSERT INTO CompositeIndexPerRegion (id, compositeIndex, region) VALUES
(1, 'DOW', 'NA');
INSERT INTO SimulateSecurities (cusip, symbol, latestMarketCap, companyName, sector, region, securityColor, effectiveStartDate, effectiveEndDate) VALUES
('000000A01', 'ALFA', 52000000000, 'Alfa Motors', 'Industrials', 'NA', '#3B7DD8', '2024-01-02', '2024-01-22'),
('000000B02', 'BRVO', 31000000000, 'Bravo Foods', 'Consumer Staples', 'NA', '#D8843B', '2024-01-02', '2024-01-22'),
('000000C03', 'CHRL', 88000000000, 'Charlie Soft', 'Information Technology', 'NA', '#4BB04F', '2024-01-02', '2024-01-22');
INSERT INTO Security (cusip, symbol, securityType, localCurrency, securityClass, countryCode, market, sector, companyName, color) VALUES
('000000A01', 'ALFA', 'EQUITY', 'USD', 'COMMON', 'NA', 'EQUITY', 'Industrials', 'Alfa Motors', '#3B7DD8'),
('000000B02', 'BRVO', 'EQUITY', 'USD', 'COMMON', 'NA', 'EQUITY', 'Consumer Staples', 'Bravo Foods', '#D8843B'),
('000000C03', 'CHRL', 'EQUITY', 'USD', 'COMMON', 'NA', 'EQUITY', 'Information Technology', 'Charlie Soft', '#4BB04F');
INSERT INTO SecurityIndex (compositeCode, cusip, symbol, weight, percentage) VALUES
('DOW', '000000A01', 'ALFA', 0.3333, 33.33),
('DOW', '000000B02', 'BRVO', 0.3333, 33.33),
('DOW', '000000C03', 'CHRL', 0.3333, 33.33);
INSERT INTO SecurityFilter (cusip, symbol, scenario, level, region) VALUES
('000000A01', 'ALFA', 1, 1, 'NA'),
('000000B02', 'BRVO', 1, 1, 'NA'),
('000000C03', 'CHRL', 1, 1, 'NA'),
('000000A01', 'ALFA', -1, 2, 'NA'),
('000000B02', 'BRVO', -1, 2, 'NA'),
('000000C03', 'CHRL', -1, 2, 'NA'),
('000000A01', 'ALFA', -1, 10, 'NA'),
('000000B02', 'BRVO', -1, 10, 'NA'),
('000000C03', 'CHRL', -1, 10, 'NA');
INSERT INTO CompositeIndex (code, date, frequency, price) VALUES
('DOW', '2024-01-02', 'WEEKLY', 37000.0),
('DOW', '2024-01-03', 'WEEKLY', 37198.54),
('DOW', '2024-01-04', 'WEEKLY', 37282.58),
('DOW', '2024-01-05', 'WEEKLY', 37242.89),
('DOW', '2024-01-08', 'WEEKLY', 37183.99),
('DOW', '2024-01-09', 'WEEKLY', 37228.08),
('DOW', '2024-01-10', 'WEEKLY', 37402.65),
('DOW', '2024-01-11', 'WEEKLY', 37615.23),
('DOW', '2024-01-12', 'WEEKLY', 37738.43),
('DOW', '2024-01-15', 'WEEKLY', 37726.99),
('DOW', '2024-01-16', 'WEEKLY', 37659.48),
('DOW', '2024-01-17', 'WEEKLY', 37666.0),
('DOW', '2024-01-18', 'WEEKLY', 37808.59),
('DOW', '2024-01-19', 'WEEKLY', 38024.18),
('DOW', '2024-01-22', 'WEEKLY', 38182.61);
INSERT INTO EquityHistory (cusip, symbol, date, closingPrice, adjustedPrice, countryCode) VALUES
('000000A01', 'ALFA', '2024-01-02', 100.0, 100.0, 'NA'),
('000000A01', 'ALFA', '2024-01-03', 101.24, 101.24, 'NA'),
('000000A01', 'ALFA', '2024-01-04', 101.71, 101.71, 'NA'),
('000000A01', 'ALFA', '2024-01-05', 101.34, 101.34, 'NA'),
('000000A01', 'ALFA', '2024-01-08', 100.84, 100.84, 'NA'),
('000000A01', 'ALFA', '2024-01-09', 101.04, 101.04, 'NA'),
('000000A01', 'ALFA', '2024-01-10', 102.12, 102.12, 'NA'),
('000000A01', 'ALFA', '2024-01-11', 103.46, 103.46, 'NA'),
('000000A01', 'ALFA', '2024-01-12', 104.19, 104.19, 'NA'),
('000000A01', 'ALFA', '2024-01-15', 104.01, 104.01, 'NA'),
('000000A01', 'ALFA', '2024-01-16', 103.46, 103.46, 'NA'),
('000000A01', 'ALFA', '2024-01-17', 103.4, 103.4, 'NA'),
('000000A01', 'ALFA', '2024-01-18', 104.26, 104.26, 'NA'),
('000000A01', 'ALFA', '2024-01-19', 105.62, 105.62, 'NA'),
('000000A01', 'ALFA', '2024-01-22', 106.59, 106.59, 'NA'),
('000000B02', 'BRVO', '2024-01-02', 50.0, 50.0, 'NA'),
('000000B02', 'BRVO', '2024-01-03', 50.35, 50.35, 'NA'),
('000000B02', 'BRVO', '2024-01-04', 49.42, 49.42, 'NA'),
('000000B02', 'BRVO', '2024-01-05', 49.56, 49.56, 'NA'),
('000000B02', 'BRVO', '2024-01-08', 50.09, 50.09, 'NA'),
('000000B02', 'BRVO', '2024-01-09', 49.23, 49.23, 'NA'),
('000000B02', 'BRVO', '2024-01-10', 49.13, 49.13, 'NA'),
('000000B02', 'BRVO', '2024-01-11', 49.8, 49.8, 'NA'),
('000000B02', 'BRVO', '2024-01-12', 49.06, 49.06, 'NA'),
('000000B02', 'BRVO', '2024-01-15', 48.72, 48.72, 'NA'),
('000000B02', 'BRVO', '2024-01-16', 49.46, 49.46, 'NA'),
('000000B02', 'BRVO', '2024-01-17', 48.9, 48.9, 'NA'),
('000000B02', 'BRVO', '2024-01-18', 48.35, 48.35, 'NA'),
('000000B02', 'BRVO', '2024-01-19', 49.08, 49.08, 'NA'),
('000000B02', 'BRVO', '2024-01-22', 48.74, 48.74, 'NA'),
('000000C03', 'CHRL', '2024-01-02', 200.0, 200.0, 'NA'),
('000000C03', 'CHRL', '2024-01-03', 201.48, 201.48, 'NA'),
('000000C03', 'CHRL', '2024-01-04', 201.84, 201.84, 'NA'),
('000000C03', 'CHRL', '2024-01-05', 204.42, 204.42, 'NA'),
('000000C03', 'CHRL', '2024-01-08', 203.73, 203.73, 'NA'),
('000000C03', 'CHRL', '2024-01-09', 207.3, 207.3, 'NA'),
('000000C03', 'CHRL', '2024-01-10', 205.7, 205.7, 'NA'),
('000000C03', 'CHRL', '2024-01-11', 210.07, 210.07, 'NA'),
('000000C03', 'CHRL', '2024-01-12', 207.79, 207.79, 'NA'),
('000000C03', 'CHRL', '2024-01-15', 212.71, 212.71, 'NA'),
('000000C03', 'CHRL', '2024-01-16', 210.02, 210.02, 'NA'),
('000000C03', 'CHRL', '2024-01-17', 215.2, 215.2, 'NA'),
('000000C03', 'CHRL', '2024-01-18', 212.42, 212.42, 'NA'),
('000000C03', 'CHRL', '2024-01-19', 217.53, 217.53, 'NA'),
('000000C03', 'CHRL', '2024-01-22', 214.97, 214.97, 'NA');
INSERT INTO EarliestLatestDate (earliestDate, latestDate, analysisFrequencyType, strategy, countryCode) VALUES
('2024-01-02', '2024-01-22', 'DAILY', 'NONE', 'NA'),
('2024-01-02', '2024-01-22', 'WEEKLY', 'NONE', 'NA');
INSERT INTO Hint (ID, state, type, initialDelay, finalDelay, mobileText, standaloneText, endConditionType, region, mode, strategy) VALUES
(1, 'ANALYSIS_PAUSED', 'INSTRUCTION', 0, 0, 'The analysis is paused. Press play to go on.', 'The analysis is paused. Press play to go on.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(2, 'ANALYSIS_END', 'INSTRUCTION', 0, 0, 'The analysis period is over. Open a security card to trade.', 'The analysis period is over. Open a security card to trade.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(3, 'SELECT_ANALYSIS_START', 'INSTRUCTION', 0, 0, 'Select the start of the analysis period.', 'Select the start of the analysis period.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(4, 'WAITING_OPEN_TRANSACTION', 'INSTRUCTION', 0, 0, 'Open a position on a security.', 'Open a position on a security.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(5, 'WAITING_OPEN_CONFIRM', 'INSTRUCTION', 0, 0, 'Confirm the transaction to open the position.', 'Confirm the transaction to open the position.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(6, 'WAITING_INFOCARD', 'INSTRUCTION', 0, 0, 'Close the info card to go on.', 'Close the info card to go on.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(7, 'WAITING_START_TRADING', 'INSTRUCTION', 0, 0, 'Press play to start trading.', 'Press play to start trading.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(8, 'TRADING_END', 'INSTRUCTION', 0, 0, 'The trading period is over. Close your positions.', 'The trading period is over. Close your positions.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(9, 'WAITING_CLOSE_TRANSACTION', 'INSTRUCTION', 0, 0, 'Close the position on the security.', 'Close the position on the security.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(10, 'WAITING_CLOSE_CONFIRM', 'INSTRUCTION', 0, 0, 'Confirm the transaction to close the position.', 'Confirm the transaction to close the position.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(11, 'TIME_VIEW_ENTER', 'INSTRUCTION', 0, 0, 'Enter the time view to see how your portfolio did.', 'Enter the time view to see how your portfolio did.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(12, 'OPEN_SECURITY_AND_OPEN_POSITION', 'INSTRUCTION', 0, 0, 'Open a security card and open a position.', 'Open a security card and open a position.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(13, 'OPEN_SECURITY_AND_OPEN_MORE_POSITION', 'INSTRUCTION', 0, 0, 'Open another security card and open one more position.', 'Open another security card and open one more position.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(14, 'OPEN_SECURITY_AND_CLOSE_POSITION', 'INSTRUCTION', 0, 0, 'Open a security card and close its position.', 'Open a security card and close its position.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(15, 'CLOSE_INFO_CARD_AND_GO_TO_SANDBOX', 'INSTRUCTION', 0, 0, 'Close the info card and go to the sandbox.', 'Close the info card and go to the sandbox.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(16, 'CREATE_GROUP_HORIZONTAL', 'INSTRUCTION', 0, 0, 'Drag across the securities to group them.', 'Drag across the securities to group them.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(17, 'CREATE_GROUP_VERTICAL', 'INSTRUCTION', 0, 0, 'Drag down the securities to group them.', 'Drag down the securities to group them.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(18, 'SANDBOX_ENTER_ANALISE_DATA', 'INSTRUCTION', 0, 0, 'Open the data to analyse it.', 'Open the data to analyse it.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(19, 'SANDBOX_ANALISE_GRAPH_ENTER', 'INSTRUCTION', 0, 0, 'Open the graph.', 'Open the graph.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(20, 'SANDBOX_ANALISE_GRAPH_DRAG', 'INSTRUCTION', 0, 0, 'Drag a value onto an axis of the graph.', 'Drag a value onto an axis of the graph.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(21, 'SANDBOX_ANALISE_TIME_ENTER', 'INSTRUCTION', 0, 0, 'Open the time view of the data.', 'Open the time view of the data.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(22, 'SANDBOX_EXIT', 'INSTRUCTION', 0, 0, 'Leave the sandbox to go on.', 'Leave the sandbox to go on.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(23, 'SWIPE_TO_MARKET', 'INSTRUCTION', 0, 0, 'Swipe to see the market.', 'Swipe to see the market.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(24, 'CLOSE_TARGET_POSITION', 'RECTANGLE_ARROW', 0, 0, 'Close this position.', 'Close this position.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(25, 'PRESS_PLAY_TO_CONTINUE', 'RECTANGLE_ARROW', 0, 0, 'Press play to continue.', 'Press play to continue.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(26, 'TUTORIAL_POPUP_TRANSACTION_ACTION', 'RECTANGLE_ARROW', 0, 0, 'Choose the transaction here.', 'Choose the transaction here.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(27, 'TUTORIAL_POPUP_TRANSACTION_ACTION_2', 'RECTANGLE_ARROW', 0, 0, 'Confirm the transaction here.', 'Confirm the transaction here.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(28, 'TUTORIAL_FINISH_CHANGING_AXES', 'RECTANGLE', 0, 0, 'The graph now shows the values you chose.', 'The graph now shows the values you chose.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(29, 'TUTORIAL_FINISH_CHANGING_AXES_MOMENTUM_LAB3', 'RECTANGLE', 0, 0, 'The graph now shows the momentum of each security.', 'The graph now shows the momentum of each security.', 'NONE', 'NA', 'LEARN', 'MOMENTUM'),
(30, 'PAIR_TRANSACTION_TIP', 'INSTRUCTION', 0, 0, 'A pair trade opens two positions: long on one security and short on the other.', 'A pair trade opens two positions: long on one security and short on the other.', 'NONE', 'NA', 'LEARN', 'PAIRS_TRADING');
