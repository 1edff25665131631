// Stands in for the game server's Compete side (not the real server): the users' portfolios and
// their transactions, valued day by day on the seed's prices, answered as the pages, modify lists
// and transaction replies that PortfolioConnector / PortfolioTransactionConnector parse; the
// securities, pairs and groups that PortfolioSecurity(Pairs/Group)Connector parse, the past
// performance that PastPerformanceSimulationConnector parses, and the leaderboards that
// LeaderboardsConnector parses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using static Beltato.GameServer.GameServerHost;

namespace Beltato.GameServer
{
    public class PortfolioRecord
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public string Type { get; set; }
        public string Strategy { get; set; }
        public int ParentId { get; set; }
        public double InitialCash { get; set; }
        public DateTime Inception { get; set; }
        public DateTime? CloseDate { get; set; }
        public List<TradeRecord> Trades { get; set; } = new List<TradeRecord>();
        /// <summary>The cusips picked for the portfolio; its pages carry these (all of the region's before a pick).</summary>
        public List<string> Securities { get; set; } = new List<string>();
    }

    public class TradeRecord
    {
        public string Cusip { get; set; }
        public double Shares { get; set; }
        public double Price { get; set; }
        public DateTime Date { get; set; }
    }

    internal class CompeteBook
    {
        readonly JsonObject _seed;
        readonly ServerState _state;
        readonly Dictionary<string, SortedList<DateTime, double>> _prices = new Dictionary<string, SortedList<DateTime, double>>();
        readonly Dictionary<string, SortedList<DateTime, double>> _indexes = new Dictionary<string, SortedList<DateTime, double>>();
        readonly List<DateTime> _daily;
        readonly List<DateTime> _weekly;

        /// <summary>One position at a date: signed shares, signed cost and realized gain.</summary>
        class Holding
        {
            public double shares, cost, realized;
            public DateTime opened;
        }

        /// <summary>A portfolio's state at one date.</summary>
        class Snapshot
        {
            public double ownCash, marketValue, realized, unrealized, bookValue, totalLong, totalShort;
            public Dictionary<string, Holding> holdings = new Dictionary<string, Holding>();
        }

        public CompeteBook(JsonObject p_seed, ServerState p_state)
        {
            _seed = p_seed;
            _state = p_state;
            foreach (JsonObject row in _seed["tables"]["EquityHistory"].AsArray())
                Series(_prices, Str(row, "cusip"))[Date(row["date"])] = (double)row["adjustedPrice"];
            foreach (JsonObject row in _seed["tables"]["CompositeIndex"].AsArray())
                Series(_indexes, Str(row, "code"))[Date(row["date"])] = (double)row["price"];
            _daily = _prices.Values.SelectMany(s => s.Keys).Distinct().OrderBy(d => d).ToList();
            _weekly = _daily.Where(IsWeekEnd).ToList();
        }

        static SortedList<DateTime, double> Series(Dictionary<string, SortedList<DateTime, double>> p_dict, string p_key)
        {
            if (!p_dict.ContainsKey(p_key))
                p_dict[p_key] = new SortedList<DateTime, double>();
            return p_dict[p_key];
        }

        static DateTime Date(JsonNode p_node)
        {
            return DateTime.Parse(p_node.ToString(), CultureInfo.InvariantCulture);
        }

        static string Day(DateTime p_date)
        {
            return p_date.ToString(FORMAT_DATE, CultureInfo.InvariantCulture);
        }

        static double Round(double p_value)
        {
            return double.IsNaN(p_value) || double.IsInfinity(p_value) ? 0 : Math.Round(p_value, 6);
        }

        /// <summary>The last trading day of its week.</summary>
        public bool IsWeekEnd(DateTime p_date)
        {
            int index = _daily.IndexOf(p_date);
            return index >= 0 && (index == _daily.Count - 1 || _daily[index + 1] > p_date.AddDays(DayOfWeek.Saturday - p_date.DayOfWeek));
        }

        static double PriceAt(SortedList<DateTime, double> p_series, DateTime p_date)
        {
            double price = p_series.Values[0];
            foreach (var pair in p_series)
            {
                if (pair.Key > p_date)
                    break;
                price = pair.Value;
            }
            return price;
        }

        IEnumerable<JsonObject> Table(string p_table)
        {
            return _seed["tables"][p_table].AsArray().Select(r => r.AsObject());
        }

        string RegionOf(string p_email)
        {
            return _state.Users.FirstOrDefault(u => u.Email == p_email)?.Region;
        }

        string IndexOf(string p_region)
        {
            return Table("CompositeIndexPerRegion").Where(r => Str(r, "region") == p_region).Select(r => Str(r, "compositeIndex")).FirstOrDefault();
        }

        List<JsonObject> SecuritiesOf(string p_region)
        {
            return Table("SimulateSecurities").Where(r => Str(r, "region") == p_region && _prices.ContainsKey(Str(r, "cusip"))).ToList();
        }

        PortfolioRecord Find(string p_id)
        {
            return _state.Portfolios.FirstOrDefault(p => p.Id.ToString() == p_id);
        }

        PortfolioRecord MasterOf(string p_email)
        {
            return _state.Portfolios.FirstOrDefault(p => p.Email == p_email && p.Type == "MASTER");
        }

        IEnumerable<PortfolioRecord> ChildrenOf(PortfolioRecord p_portfolio)
        {
            return _state.Portfolios.Where(p => p.ParentId == p_portfolio.Id);
        }

        List<PortfolioRecord> ParentsOf(PortfolioRecord p_portfolio)
        {
            var list = new List<PortfolioRecord>();
            for (var parent = Find(p_portfolio.ParentId.ToString()); parent != null; parent = Find(parent.ParentId.ToString()))
                list.Add(parent);
            return list;
        }

        #region Valuation

        Snapshot Value(PortfolioRecord p_portfolio, DateTime p_date)
        {
            var snapshot = new Snapshot { ownCash = p_portfolio.InitialCash };
            foreach (var child in ChildrenOf(p_portfolio).Where(c => c.Inception <= p_date))
            {
                var childValue = Value(child, p_date);
                snapshot.ownCash -= child.InitialCash;
                snapshot.marketValue += childValue.marketValue;
                snapshot.realized += childValue.realized;
                snapshot.unrealized += childValue.unrealized;
                snapshot.bookValue += childValue.bookValue;
                snapshot.totalLong += childValue.totalLong;
                snapshot.totalShort += childValue.totalShort;
            }
            foreach (var trade in p_portfolio.Trades.Where(t => t.Date <= p_date).OrderBy(t => t.Date))
            {
                if (!snapshot.holdings.TryGetValue(trade.Cusip, out var holding) || holding.shares == 0)
                    snapshot.holdings[trade.Cusip] = holding = new Holding { opened = trade.Date, realized = holding?.realized ?? 0 };
                snapshot.ownCash -= trade.Shares * trade.Price;
                if (holding.shares != 0 && Math.Sign(trade.Shares) != Math.Sign(holding.shares))
                {
                    // Reducing: the sold part leaves at its average cost.
                    double closed = Math.Min(Math.Abs(trade.Shares), Math.Abs(holding.shares)) * Math.Sign(holding.shares);
                    double average = holding.cost / holding.shares;
                    holding.realized += closed * (trade.Price - average);
                    holding.cost -= closed * average;
                    holding.shares -= closed;
                }
                else
                {
                    holding.shares += trade.Shares;
                    holding.cost += trade.Shares * trade.Price;
                }
            }
            snapshot.marketValue += snapshot.ownCash;
            foreach (var pair in snapshot.holdings)
            {
                double value = pair.Value.shares * PriceAt(_prices[pair.Key], p_date);
                snapshot.marketValue += value;
                snapshot.realized += pair.Value.realized;
                snapshot.unrealized += value - pair.Value.cost;
                snapshot.bookValue += Math.Abs(pair.Value.cost);
                snapshot.totalLong += Math.Max(value, 0);
                snapshot.totalShort += Math.Max(-value, 0);
            }
            return snapshot;
        }

        /// <summary>Returns, risk, Sharpe ratio, alpha and beta of a value series against a benchmark.</summary>
        static double[] Statistics(IList<double> p_values, IList<double> p_benchmark)
        {
            var returns = new List<double>();
            var benchmark = new List<double>();
            for (int i = 1; i < p_values.Count; i++)
            {
                returns.Add(p_values[i - 1] == 0 ? 0 : p_values[i] / p_values[i - 1] - 1);
                benchmark.Add(p_benchmark[i - 1] == 0 ? 0 : p_benchmark[i] / p_benchmark[i - 1] - 1);
            }
            if (returns.Count == 0)
                return new double[5];
            double average = returns.Average(), averageBenchmark = benchmark.Average();
            double risk = Math.Sqrt(returns.Sum(r => (r - average) * (r - average)) / returns.Count);
            double varianceBenchmark = benchmark.Sum(b => (b - averageBenchmark) * (b - averageBenchmark)) / returns.Count;
            double covariance = returns.Select((r, i) => (r - average) * (benchmark[i] - averageBenchmark)).Sum() / returns.Count;
            double beta = varianceBenchmark == 0 ? 0 : covariance / varianceBenchmark;
            return new[] { average, risk, risk == 0 ? 0 : average / risk, average - beta * averageBenchmark, beta };
        }

        List<double> IndexValues(string p_region, IEnumerable<DateTime> p_dates)
        {
            string code = IndexOf(p_region);
            return p_dates.Select(d => code != null && _indexes.ContainsKey(code) ? PriceAt(_indexes[code], d) : 1).ToList();
        }

        #endregion

        #region Pages

        JsonObject PortfolioJson(PortfolioRecord p_portfolio, List<DateTime> p_period, int p_from, int p_to, DateTime p_asOf)
        {
            var json = new JsonObject
            {
                ["portfolioID"] = p_portfolio.Id.ToString(),
                ["parentPortfolioID"] = p_portfolio.ParentId == 0 ? string.Empty : p_portfolio.ParentId.ToString(),
                ["tradedFlag"] = p_portfolio.Trades.Count > 0 ? 1 : 0,
                ["showAsSub"] = 0,
                ["portfolioType"] = p_portfolio.Type,
                ["inceptionDate"] = Day(p_portfolio.Inception),
                ["asOfDate"] = Day(p_asOf),
                ["childPortfolioIDs"] = new JsonArray(ChildrenOf(p_portfolio).Select(c => (JsonNode)c.Id.ToString()).ToArray()),
                ["portfoliosAmount"] = new JsonArray(ChildrenOf(p_portfolio).Where(c => c.Strategy != null).GroupBy(c => c.Strategy)
                    .Select(g => (JsonNode)new JsonObject { [g.Key] = g.Count().ToString() }).ToArray())
            };
            if (p_portfolio.Strategy != null)
                json["investmentStrategy"] = p_portfolio.Strategy;
            if (p_portfolio.CloseDate != null)
                json["closeDate"] = Day(p_portfolio.CloseDate.Value);

            var dates = p_period.Where(d => d >= p_portfolio.Inception).ToList();
            var snapshots = dates.Select(d => Value(p_portfolio, d)).ToList();
            var values = snapshots.Select(s => s.marketValue).ToList();
            var benchmark = IndexValues(RegionOf(p_portfolio.Email), dates);
            var perDate = new JsonArray();
            for (int i = 0; i < dates.Count; i++)
            {
                int step = p_period.IndexOf(dates[i]);
                if (step < p_from || step > p_to)
                    continue;
                var s = snapshots[i];
                var statistics = Statistics(values.Take(i + 1).ToList(), benchmark.Take(i + 1).ToList());
                perDate.Add(new JsonObject
                {
                    ["date"] = Day(dates[i]),
                    ["stepInPeriod"] = step,
                    ["cumulativeReturn"] = Round(s.marketValue / p_portfolio.InitialCash - 1),
                    ["risk"] = Round(statistics[1]),
                    ["cash"] = Round(s.ownCash),
                    ["initialCash"] = p_portfolio.InitialCash,
                    ["totalGains"] = Round(s.marketValue - p_portfolio.InitialCash),
                    ["realizedGains"] = Round(s.realized),
                    ["unrealizedGains"] = Round(s.unrealized),
                    ["bookValue"] = Round(s.bookValue),
                    ["periodReturn"] = Round(i == 0 ? 0 : values[i] / values[i - 1] - 1),
                    ["marketValue"] = Round(s.marketValue),
                    ["periodicTotalGains"] = Round(i == 0 ? 0 : values[i] - values[i - 1]),
                    ["sharpeRatio"] = Round(statistics[2]),
                    ["averagePeriodicReturns"] = Round(statistics[0]),
                    ["benchmarkReturn"] = Round(benchmark[i] / benchmark[0] - 1),
                    ["alpha"] = Round(statistics[3]),
                    ["beta"] = Round(statistics[4]),
                    ["portfolioNumber"] = ChildrenOf(p_portfolio).Count(),
                    ["totalLong"] = Round(s.totalLong),
                    ["totalShort"] = Round(s.totalShort),
                    ["unallocatedCash"] = Round(s.ownCash)
                });
            }
            json["perDateData"] = perDate;
            return json;
        }

        JsonObject EquityJson(JsonObject p_security, List<DateTime> p_period, int p_from, int p_to)
        {
            var json = new JsonObject
            {
                ["cusip"] = Str(p_security, "cusip"),
                ["sector"] = Str(p_security, "sector"),
                ["symbol"] = Str(p_security, "symbol"),
                ["displayedSymbol"] = Str(p_security, "symbol"),
                ["companyName"] = Str(p_security, "companyName"),
                ["securityColor"] = Str(p_security, "securityColor"),
                ["latestMarketCap"] = p_security["latestMarketCap"]?.DeepClone(),
                ["marketCapType"] = MarketCapType((double)p_security["latestMarketCap"]),
                ["type"] = "EQUITY"
            };
            var prices = _prices[Str(p_security, "cusip")];
            json["perDateData"] = PricePerDate(p_period, p_period.Select(d => PriceAt(prices, d)).ToList(), p_from, p_to);
            return json;
        }

        /// <summary>The per-date data of a price series over the page's steps p_from to p_to.</summary>
        static JsonArray PricePerDate(List<DateTime> p_period, List<double> p_values, int p_from, int p_to)
        {
            var perDate = new JsonArray();
            for (int i = p_from; i <= p_to && i < p_period.Count; i++)
            {
                var statistics = Statistics(p_values.Take(i + 1).ToList(), p_values.Take(i + 1).ToList());
                perDate.Add(new JsonObject
                {
                    ["date"] = Day(p_period[i]),
                    ["stepInPeriod"] = i,
                    ["cumulativeReturn"] = Round(p_values[i] / p_values[0] - 1),
                    ["risk"] = Round(statistics[1]),
                    ["adjustedPrice"] = p_values[i],
                    ["closePrice"] = p_values[i]
                });
            }
            return perDate;
        }

        JsonArray PositionsJson(PortfolioRecord p_portfolio, List<DateTime> p_period, int p_from, int p_to)
        {
            var positions = new Dictionary<string, JsonObject>();
            for (int i = p_from; i <= p_to && i < p_period.Count; i++)
            {
                foreach (var pair in Value(p_portfolio, p_period[i]).holdings)
                {
                    var security = Table("SimulateSecurities").First(r => Str(r, "cusip") == pair.Key);
                    double value = pair.Value.shares * PriceAt(_prices[pair.Key], p_period[i]);
                    string direction = pair.Value.shares < 0 || (pair.Value.shares == 0 && pair.Value.cost < 0) ? "SHORT" : "LONG";
                    if (!positions.ContainsKey(pair.Key))
                        positions[pair.Key] = new JsonObject
                        {
                            ["portfolioID"] = p_portfolio.Id.ToString(),
                            ["cusip"] = pair.Key,
                            ["symbol"] = Str(security, "symbol"),
                            ["creationDate"] = Day(pair.Value.opened),
                            ["positionType"] = direction,
                            ["perDateData"] = new JsonArray()
                        };
                    positions[pair.Key]["perDateData"].AsArray().Add(new JsonObject
                    {
                        ["date"] = Day(p_period[i]),
                        ["stepInPeriod"] = i,
                        ["cumulativeReturn"] = Round(pair.Value.cost == 0 ? 0 : (value - pair.Value.cost) / Math.Abs(pair.Value.cost)),
                        ["risk"] = 0,
                        ["unrealizedGain"] = Round(value - pair.Value.cost),
                        ["bookValue"] = Round(Math.Abs(pair.Value.cost)),
                        ["cumulativeTotalGain"] = Round(value - pair.Value.cost + pair.Value.realized),
                        ["positionType"] = direction,
                        ["status"] = pair.Value.shares == 0 ? "CLOSED" : "OPEN"
                    });
                }
            }
            return new JsonArray(positions.Values.Select(p => (JsonNode)p).ToArray());
        }

        /// <summary>
        /// Page p_page (0 = the latest) of p_perPage trade dates of the period from p_start (or the
        /// inception) to the last trade date on or before p_end.
        /// </summary>
        JsonObject Page(PortfolioRecord p_portfolio, DateTime? p_start, DateTime p_end, int p_perPage, int p_page, string p_frequency)
        {
            var all = p_frequency == "weekly" ? _weekly : _daily;
            DateTime start = p_start ?? p_portfolio.Inception;
            var period = all.Where(d => d >= start && d <= p_end).ToList();
            if (period.Count == 0)
                period.Add(all.LastOrDefault(d => d <= p_end) == default ? all[0] : all.Last(d => d <= p_end));
            int perPage = Math.Max(1, p_perPage);
            int totalPages = (period.Count + perPage - 1) / perPage;
            int page = Math.Min(Math.Max(0, p_page), totalPages - 1);
            int to = period.Count - 1 - page * perPage;
            int from = Math.Max(0, to - perPage + 1);
            string region = RegionOf(p_portfolio.Email);
            string code = IndexOf(region);

            var index = new JsonObject { ["code"] = code ?? string.Empty, ["perDateData"] = new JsonArray() };
            var indexValues = IndexValues(region, period);
            for (int i = from; i <= to; i++)
            {
                var statistics = Statistics(indexValues.Take(i + 1).ToList(), indexValues.Take(i + 1).ToList());
                index["perDateData"].AsArray().Add(new JsonObject
                {
                    ["date"] = Day(period[i]),
                    ["stepInPeriod"] = i,
                    ["cumulativeReturn"] = Round(indexValues[i] / indexValues[0] - 1),
                    ["risk"] = Round(statistics[1]),
                    ["averagePeriodicReturn"] = Round(statistics[0]),
                    ["gain"] = Round(indexValues[i] - indexValues[0]),
                    ["sharpeRatio"] = Round(statistics[2])
                });
            }

            return new JsonObject
            {
                ["totalPages"] = totalPages,
                ["page"] = page,
                ["pageStartDate"] = Day(period[from]),
                ["pageEndDate"] = Day(period[to]),
                ["pageInitialStep"] = from,
                ["pageFinalStep"] = to,
                ["startPeriodDate"] = Day(period[0]),
                ["endPeriodDate"] = Day(period[period.Count - 1]),
                ["thisPortfolioData"] = PortfolioJson(p_portfolio, period, from, to, period[to]),
                ["parentPortfoliosData"] = new JsonArray(ParentsOf(p_portfolio).Select(p => (JsonNode)PortfolioJson(p, period, from, to, period[to])).ToArray()),
                ["childPortfoliosData"] = new JsonArray(ChildrenOf(p_portfolio).Select(p => (JsonNode)PortfolioJson(p, period, from, to, period[to])).ToArray()),
                ["compositeIndexData"] = new JsonArray(index),
                ["equityData"] = new JsonArray(SecuritiesOf(region).Where(s => p_portfolio.Securities.Count == 0 || p_portfolio.Securities.Contains(Str(s, "cusip"))).Select(s => (JsonNode)EquityJson(s, period, from, to)).ToArray()),
                ["positionData"] = PositionsJson(p_portfolio, period, from, to),
                // Values are worked out on every request, so every page comes back calculated.
                ["calculated"] = true
            };
        }

        JsonObject ModifyItem(PortfolioRecord p_portfolio, DateTime p_date)
        {
            var s = Value(p_portfolio, p_date);
            var json = new JsonObject
            {
                ["portfolioID"] = p_portfolio.Id.ToString(),
                ["cash"] = Round(s.ownCash),
                ["initialCash"] = p_portfolio.InitialCash,
                ["unallocatedCash"] = Round(s.ownCash),
                ["cumulativeRealizedGain"] = Round(s.realized),
                ["bookValue"] = Round(s.bookValue),
                ["totalLong"] = Round(s.totalLong),
                ["totalShort"] = Round(s.totalShort),
                ["marketCap"] = Round(s.marketValue)
            };
            if (p_portfolio.CloseDate != null)
                json["closeDate"] = Day(p_portfolio.CloseDate.Value);
            return json;
        }

        JsonObject ModifyLists(PortfolioRecord p_portfolio, DateTime p_date)
        {
            return new JsonObject
            {
                ["thisPortfolioData"] = ModifyItem(p_portfolio, p_date),
                ["parentPortfoliosData"] = new JsonArray(ParentsOf(p_portfolio).Select(p => (JsonNode)ModifyItem(p, p_date)).ToArray())
            };
        }

        #endregion

        #region Requests

        public Reply Portfolio(string p_action, JsonObject p_body)
        {
            string email = Str(p_body, "email").ToLowerInvariant();
            if (p_action == "competeEntrance" || p_action == "add" || p_action == "preview" || p_action == "portfolioMasterReset" || (p_action == "paginatedData" && email.Length > 0))
            {
                if (RegionOf(email) == null)
                    return Fail(400, "User not found");
            }
            DateTime date;
            DateTime.TryParse(Str(p_body, p_action == "competeEntrance" ? "asOfDate" : p_action == "add" || p_action == "preview" ? "inceptionDate" : p_action == "paginatedData" ? "endDate" : "date"), CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
            var portfolio = email.Length > 0 ? MasterOf(email) : Find(Str(p_body, "portfolioID"));

            switch (p_action)
            {
                case "competeEntrance":
                    // Entering the competition the first time opens the user's master portfolio.
                    if (portfolio == null)
                        portfolio = Create(email, "MASTER", null, (double)_seed["account"]["masterInitialCash"], _daily[0], 0);
                    var tradeDates = new JsonObject
                    {
                        ["Daily"] = new JsonArray(_daily.Where(d => d <= date).Select(d => (JsonNode)Day(d)).ToArray()),
                        ["Weekly"] = new JsonArray(_weekly.Where(d => d <= date).Select(d => (JsonNode)Day(d)).ToArray())
                    };
                    var page = Page(portfolio, null, date, int.Parse(Str(p_body, "daysPerPage")), 0, "daily");
                    return Ok(new JsonObject
                    {
                        ["TradeDates"] = tradeDates,
                        ["EquitiesDefaultData"] = page["equityData"].DeepClone(),
                        ["PaginationData"] = page
                    });

                case "paginatedData":
                    if (portfolio == null)
                        return Fail(400, "PORTFOLIO_NOT_FOUND");
                    DateTime start;
                    bool hasStart = DateTime.TryParse(Str(p_body, "startDate"), CultureInfo.InvariantCulture, DateTimeStyles.None, out start);
                    return Ok(Page(portfolio, hasStart ? start : (DateTime?)null, date, int.Parse(Str(p_body, "daysPerPage")), int.Parse(Str(p_body, "page")), Str(p_body, "frequency")));

                case "add":
                    string type = Str(p_body, "type");
                    if (!_daily.Contains(date))
                        return Fail(403, "PORTFOLIO_DATE_MISMATCH");
                    if (type == "MASTER" && portfolio != null)
                        return Fail(403, "MASTER_PORTFOLIO_EXISTS");
                    var parent = type == "SUBPORTFOLIO"
                        ? _state.Portfolios.FirstOrDefault(p => p.Email == email && p.Type == "STRATEGY" && p.Strategy == Str(p_body, "strategy") && p.CloseDate == null) ?? portfolio
                        : portfolio;
                    if (type != "MASTER" && parent == null)
                        return Fail(403, "NO_MASTER_PORTFOLIO");
                    var created = Create(email, type, Str(p_body, "strategy"), double.Parse(Str(p_body, "initialCash"), CultureInfo.InvariantCulture), date, type == "MASTER" ? 0 : parent.Id);
                    return Ok("Portfolio " + created.Id + " created");

                case "modify":
                    if (portfolio == null)
                        return Fail(400, "PORTFOLIO_NOT_FOUND");
                    portfolio.InitialCash = double.Parse(Str(p_body, "initialCash"), CultureInfo.InvariantCulture);
                    return Ok(ModifyLists(portfolio, date));

                case "close":
                    if (portfolio == null)
                        return Fail(400, "PORTFOLIO_NOT_FOUND");
                    if (!_daily.Contains(date) || date < portfolio.Inception || portfolio.CloseDate != null)
                        return Fail(400, "PORTFOLIO_DATE_MISMATCH");
                    // Closing sells every open position at the day's price.
                    foreach (var pair in Value(portfolio, date).holdings.Where(h => h.Value.shares != 0))
                        portfolio.Trades.Add(new TradeRecord { Cusip = pair.Key, Shares = -pair.Value.shares, Price = PriceAt(_prices[pair.Key], date), Date = date });
                    portfolio.CloseDate = date;
                    return Ok(ModifyLists(portfolio, date));

                case "preview":
                    // The strategy portfolio the user would create on that date: not stored (and no ID).
                    if (portfolio == null)
                        return Fail(403, "NO_MASTER_PORTFOLIO");
                    var preview = new PortfolioRecord { Id = -1, Email = email, Type = "STRATEGY", Strategy = Str(p_body, "strategy"), InitialCash = Value(portfolio, date).ownCash, Inception = date, ParentId = portfolio.Id };
                    return Ok(Page(preview, null, date, 1, 0, "daily"));

                case "calculateRecursion":
                    // Values are worked out on every request, so there is nothing to recalculate.
                    return portfolio == null ? Fail(400, "PORTFOLIO_NOT_FOUND") : Ok("Portfolio " + portfolio.Id + " calculated");

                case "portfolioMasterReset":
                    var removed = _state.Portfolios.RemoveAll(p => p.Email == email);
                    return Ok(removed + " portfolios removed");
            }
            return Fail(404, "NOT_FOUND");
        }

        PortfolioRecord Create(string p_email, string p_type, string p_strategy, double p_initialCash, DateTime p_inception, int p_parentId)
        {
            var portfolio = new PortfolioRecord
            {
                Id = _state.Portfolios.Select(p => p.Id).DefaultIfEmpty(0).Max() + 1,
                Email = p_email,
                Type = p_type,
                Strategy = string.IsNullOrEmpty(p_strategy) ? null : p_strategy,
                InitialCash = p_initialCash,
                Inception = p_inception,
                ParentId = p_parentId
            };
            _state.Portfolios.Add(portfolio);
            return portfolio;
        }

        /// <summary>
        /// OL opens or adds to a long, OS a short; CL and CS reduce them by a value.
        /// </summary>
        public Reply AddTransaction(JsonObject p_body)
        {
            var portfolio = Find(Str(p_body, "portfolioID"));
            string cusip = Str(p_body, "cusip");
            if (portfolio == null || !_prices.ContainsKey(cusip))
                return Fail(400, "INVALID_FIELD");
            DateTime date;
            if (!DateTime.TryParse(Str(p_body, "date"), CultureInfo.InvariantCulture, DateTimeStyles.None, out date) || !_daily.Contains(date)
                || date < portfolio.Inception || portfolio.CloseDate != null)
                return Fail(403, "PORTFOLIO_DATE_MISMATCH");

            double price = PriceAt(_prices[cusip], date);
            double value = double.Parse(Str(p_body, "transactionValue"), CultureInfo.InvariantCulture);
            Value(portfolio, date).holdings.TryGetValue(cusip, out var holding);
            double held = holding?.shares ?? 0;
            double shares;
            switch (Str(p_body, "transactionType"))
            {
                case "OL":
                    if (held < 0)
                        return Fail(403, "TRANSACTION_DIRECTION_MISMATCH");
                    shares = value / price;
                    break;
                case "OS":
                    if (held > 0)
                        return Fail(403, "TRANSACTION_DIRECTION_MISMATCH");
                    shares = -value / price;
                    break;
                case "CL":
                case "CS":
                    if (Str(p_body, "transactionType") == "CL" ? held <= 0 : held >= 0)
                        return Fail(403, "TRANSACTION_DIRECTION_MISMATCH");
                    if (value > Math.Abs(held) * price + 0.005)
                        return Fail(403, "TRANSACTION_GREATER_THAN_TAXLOTS_VALUE");
                    shares = -Math.Sign(held) * value / price;
                    break;
                default:
                    return Fail(400, "INVALID_FIELD");
            }
            portfolio.Trades.Add(new TradeRecord { Cusip = cusip, Shares = shares, Price = price, Date = date });

            var after = Value(portfolio, date).holdings[cusip];
            double marketValue = after.shares * price;
            var reply = ModifyLists(portfolio, date);
            reply["state"] = after.shares == 0 ? "POSITION_CLOSED" : "POSITION_OPEN";
            reply["transactionDate"] = Day(date);
            reply["positionData"] = new JsonObject
            {
                ["portfolioID"] = portfolio.Id.ToString(),
                ["cusip"] = cusip,
                ["symbol"] = Table("SimulateSecurities").Where(r => Str(r, "cusip") == cusip).Select(r => Str(r, "symbol")).FirstOrDefault() ?? cusip,
                ["creationDate"] = Day(after.opened),
                ["positionType"] = after.shares < 0 || (after.shares == 0 && shares > 0) ? "SHORT" : "LONG",
                ["cumulativeReturn"] = Round(after.cost == 0 ? 0 : (marketValue - after.cost) / Math.Abs(after.cost)).ToString(CultureInfo.InvariantCulture),
                ["unrealizedGain"] = Round(marketValue - after.cost).ToString(CultureInfo.InvariantCulture)
            };
            return Ok(reply);
        }

        #endregion

        #region Securities, pairs and groups

        static string MarketCapType(double p_marketCap)
        {
            return p_marketCap >= 10e9 ? "LARGE" : p_marketCap >= 2e9 ? "MID" : "SMALL";
        }

        /// <summary>The seeded security that p_id names by cusip or by symbol.</summary>
        JsonObject SecurityOf(string p_id)
        {
            return Table("SimulateSecurities").FirstOrDefault(r => (Str(r, "cusip") == p_id || Str(r, "symbol") == p_id) && _prices.ContainsKey(Str(r, "cusip")));
        }

        /// <summary>Slope (per step, of the price over its first price) and correlation with time of a series.</summary>
        static double[] Trend(IList<double> p_values)
        {
            if (p_values.Count < 2)
                return new double[2];
            var steps = Enumerable.Range(0, p_values.Count).Select(i => (double)i).ToList();
            double meanStep = steps.Average(), meanValue = p_values.Average();
            double slope = steps.Sum(x => (x - meanStep) * (p_values[(int)x] - meanValue)) / steps.Sum(x => (x - meanStep) * (x - meanStep));
            return new[] { slope / p_values[0], Correlation(steps, p_values) };
        }

        static double Correlation(IList<double> p_a, IList<double> p_b)
        {
            double meanA = p_a.Average(), meanB = p_b.Average();
            double sab = p_a.Select((a, i) => (a - meanA) * (p_b[i] - meanB)).Sum();
            double saa = p_a.Sum(a => (a - meanA) * (a - meanA)), sbb = p_b.Sum(b => (b - meanB) * (b - meanB));
            return saa == 0 || sbb == 0 ? 0 : sab / Math.Sqrt(saa * sbb);
        }

        List<double> PricesOn(string p_cusip, IEnumerable<DateTime> p_dates)
        {
            return p_dates.Select(d => PriceAt(_prices[p_cusip], d)).ToList();
        }

        /// <summary>
        /// The request's period (startDate to endDate at its frequency) and the steps of its page: the
        /// daysPerPage trade dates that end on asOfDate.
        /// </summary>
        List<DateTime> PeriodOf(JsonObject p_body, out int p_from, out int p_to)
        {
            DateTime start = DateTime.Parse(Str(p_body, "startDate"), CultureInfo.InvariantCulture);
            DateTime end = DateTime.Parse(Str(p_body, "endDate"), CultureInfo.InvariantCulture);
            DateTime asOf = DateTime.Parse(Str(p_body, "asOfDate"), CultureInfo.InvariantCulture);
            var period = (Str(p_body, "frequency") == "weekly" ? _weekly : _daily).Where(d => d >= start && d <= end).ToList();
            p_to = period.FindLastIndex(d => d <= asOf);
            p_from = Math.Max(0, p_to - int.Parse(Str(p_body, "daysPerPage")) + 1);
            return period;
        }

        /// <summary>The ratios of the region's securities up to the portfolio's inception (the seed holds no statements, so only the price ratios are sent).</summary>
        public Reply Ratios(string p_portfolioId)
        {
            var portfolio = Find(p_portfolioId);
            if (portfolio == null)
                return Fail(400, "PORTFOLIO_NOT_FOUND");
            var dates = _daily.Where(d => d <= portfolio.Inception).ToList();
            var list = new JsonArray();
            foreach (var security in SecuritiesOf(RegionOf(portfolio.Email)))
            {
                var trend = Trend(PricesOn(Str(security, "cusip"), dates));
                list.Add(new JsonObject
                {
                    ["cusip"] = Str(security, "cusip"),
                    ["sector"] = Str(security, "sector"),
                    ["symbol"] = Str(security, "symbol"),
                    ["companyName"] = Str(security, "companyName"),
                    ["securityColor"] = Str(security, "securityColor"),
                    ["slope"] = Round(trend[0]),
                    ["correlation"] = Round(trend[1])
                });
            }
            return Ok(new JsonObject { ["equityData"] = list });
        }

        public Reply SaveSecurities(JsonObject p_body)
        {
            var portfolio = Find(Str(p_body, "portfolioID"));
            var securities = p_body["securities"].AsArray().Select(c => SecurityOf(c.ToString())).ToList();
            if (portfolio == null || securities.Contains(null))
                return Fail(400, "INVALID_FIELD");
            portfolio.Securities = securities.Select(s => Str(s, "cusip")).ToList();
            var period = PeriodOf(p_body, out int from, out int to);
            return Ok(new JsonObject { ["equityData"] = new JsonArray(securities.Select(s => (JsonNode)EquityJson(s, period, from, to)).ToArray()) });
        }

        /// <summary>A pair over the dates: R² of the two price series, the correlation of their daily returns, and each date's spread in standard deviations.</summary>
        JsonObject PairJson(JsonObject p_first, JsonObject p_second, List<DateTime> p_dates)
        {
            var first = PricesOn(Str(p_first, "cusip"), p_dates);
            var second = PricesOn(Str(p_second, "cusip"), p_dates);
            double correlation = Correlation(first, second);
            var spread = first.Select((p, i) => Math.Log(p / second[i])).ToList();
            double mean = spread.Average(), deviation = Math.Sqrt(spread.Sum(v => (v - mean) * (v - mean)) / spread.Count);
            var returns = new List<double>[] { new List<double>(), new List<double>() };
            for (int i = 1; i < p_dates.Count; i++)
            {
                returns[0].Add(first[i] / first[i - 1] - 1);
                returns[1].Add(second[i] / second[i - 1] - 1);
            }
            return new JsonObject
            {
                ["cusip1"] = Str(p_first, "cusip"),
                ["cusip2"] = Str(p_second, "cusip"),
                ["rSquared"] = Round(correlation * correlation).ToString(CultureInfo.InvariantCulture),
                ["reliability"] = Round(returns[0].Count < 2 ? 0 : Correlation(returns[0], returns[1])).ToString(CultureInfo.InvariantCulture),
                ["perDateData"] = new JsonArray(p_dates.Select((d, i) => (JsonNode)new JsonObject
                {
                    ["date"] = Day(d),
                    ["stepInPeriod"] = i,
                    ["sigmaVariance"] = Round(deviation == 0 ? 0 : (spread[i] - mean) / deviation)
                }).ToArray())
            };
        }

        public Reply AllPossiblePairs(JsonObject p_body)
        {
            var securities = p_body["equities"].AsArray().Select(c => SecurityOf(c.ToString())).ToList();
            if (securities.Contains(null))
                return Fail(400, "INVALID_FIELD");
            DateTime start = DateTime.Parse(Str(p_body, "startDate"), CultureInfo.InvariantCulture), end = DateTime.Parse(Str(p_body, "endDate"), CultureInfo.InvariantCulture);
            var dates = _daily.Where(d => d >= start && d <= end).ToList();
            var list = new JsonArray();
            for (int i = 0; i < securities.Count; i++)
                for (int j = i + 1; j < securities.Count; j++)
                    list.Add(PairJson(securities[i], securities[j], dates));
            return Ok(list);
        }

        /// <summary>The pairs of a portfolio over its days from inception.</summary>
        public Reply SavePairs(JsonObject p_body)
        {
            var portfolio = Find(Str(p_body, "portfolioID"));
            var pairs = p_body["pairs"].AsArray().Select(p => new[] { SecurityOf(Str(p.AsObject(), "symbol1")), SecurityOf(Str(p.AsObject(), "symbol2")) }).ToList();
            if (portfolio == null || pairs.Any(p => p.Contains(null)))
                return Fail(400, "INVALID_FIELD");
            var dates = _daily.Where(d => d >= portfolio.Inception).ToList();
            return Ok(new JsonObject { ["equityPairData"] = new JsonArray(pairs.Select(p => (JsonNode)PairJson(p[0], p[1], dates)).ToArray()) });
        }

        /// <summary>Each group as one equally weighted security: its price is the average of its members' prices over their first, times 100.</summary>
        public Reply SaveGroups(JsonObject p_body)
        {
            var portfolio = Find(Str(p_body, "portfolioID"));
            var groups = p_body["groups"].AsArray().Select(g => g.AsObject()).ToList();
            if (portfolio == null || groups.Any(g => g["equities"].AsArray().Any(c => SecurityOf(c.ToString()) == null)))
                return Fail(400, "INVALID_FIELD");
            var period = PeriodOf(p_body, out int from, out int to);
            var list = new JsonArray();
            foreach (var group in groups)
            {
                var members = group["equities"].AsArray().Select(c => Str(SecurityOf(c.ToString()), "cusip")).ToList();
                Func<DateTime, double> price = d => members.Average(c => PriceAt(_prices[c], d) / _prices[c].Values[0]) * 100;
                var trend = Trend(_daily.Where(d => d <= period[to]).Select(price).ToList());
                list.Add(new JsonObject
                {
                    ["groupNumber"] = Str(group, "groupName"),
                    ["cusip"] = "GROUP-" + portfolio.Id + "-" + Str(group, "groupName"),
                    ["creationDate"] = Str(p_body, "creationDate"),
                    ["slope"] = Round(trend[0]),
                    ["correlation"] = Round(trend[1]),
                    ["listEquityIDs"] = new JsonArray(members.Select(c => (JsonNode)c).ToArray()),
                    ["perDateData"] = PricePerDate(period, period.Select(d => Round(price(d))).ToList(), from, to)
                });
            }
            return Ok(new JsonObject { ["securityGroupData"] = list });
        }

        /// <summary>
        /// The strategy's past performance in a region: on each week's end but the last, the third of
        /// the region's securities with the steepest trend so far (the seed holds no statements, so
        /// every strategy ranks by price), bought in equal parts and held to the last trade date.
        /// </summary>
        public Reply PastPerformance(string p_region)
        {
            var securities = SecuritiesOf(p_region);
            double initialCash = (double)_seed["account"]["masterInitialCash"];
            int perGroup = Math.Max(1, securities.Count / 3);
            var results = new JsonArray();
            foreach (var analysisEnd in _weekly.Take(_weekly.Count - 1))
            {
                var past = _daily.Where(d => d <= analysisEnd).ToList();
                var picked = securities.OrderByDescending(s => Trend(PricesOn(Str(s, "cusip"), past))[0]).Take(perGroup).Select(s => Str(s, "cusip")).ToList();
                var held = _daily.Where(d => d >= analysisEnd).ToList();
                var values = held.Select(d => picked.Average(c => PriceAt(_prices[c], d) / PriceAt(_prices[c], analysisEnd)) * initialCash).ToList();
                var statistics = Statistics(values, IndexValues(p_region, held));
                results.Add(new JsonObject
                {
                    ["return"] = Round(values[values.Count - 1] / initialCash - 1),
                    ["risk"] = Round(statistics[1]),
                    ["periodicReturn"] = Round(statistics[0]),
                    ["gain"] = Round(values[values.Count - 1] - initialCash),
                    ["sharpeRatio"] = Round(statistics[2]),
                    ["marketCap"] = Round(values[values.Count - 1]),
                    ["initialCash"] = initialCash,
                    ["analysisEndDate"] = Day(analysisEnd)
                });
            }
            return Ok(new JsonObject { ["perGroup"] = Round(100.0 * perGroup / Math.Max(1, securities.Count)), ["results"] = results });
        }

        #endregion

        #region Leaderboards

        /// <summary>
        /// The stand-in's measures of a master portfolio from p_start to p_end; its ranking number
        /// ("beltato") is the cumulative return in percent.
        /// </summary>
        Dictionary<string, double> Measures(PortfolioRecord p_master, DateTime p_start, DateTime p_end)
        {
            var dates = _daily.Where(d => d >= p_start && d >= p_master.Inception && d <= p_end).ToList();
            if (dates.Count == 0)
                dates.Add(p_master.Inception);
            var values = dates.Select(d => Value(p_master, d).marketValue).ToList();
            var benchmark = IndexValues(RegionOf(p_master.Email), dates);
            var s = Statistics(values, benchmark);
            var b = Statistics(benchmark, benchmark);
            double cumulative = values[values.Count - 1] / values[0] - 1;
            return new Dictionary<string, double>
            {
                ["beltato"] = cumulative * 100,
                ["alpha"] = s[3],
                ["beta"] = s[4],
                ["risk"] = s[1],
                ["return"] = cumulative,
                ["sharperatio"] = s[2],
                ["MRAP"] = s[2] * b[1],
                ["gain"] = values[values.Count - 1] - values[0],
                ["averagePeriodicReturn"] = s[0],
                ["benchmarkRisk"] = b[1],
                ["benchmarkReturn"] = benchmark[benchmark.Count - 1] / benchmark[0] - 1,
                ["benchmarkAverage"] = b[0],
                ["benchmarkSharpe"] = b[2]
            };
        }

        List<PortfolioRecord> Members(string p_regionOrGroup)
        {
            return _state.Portfolios.Where(p => p.Type == "MASTER" && RegionOf(p.Email) == p_regionOrGroup).ToList();
        }

        static int RankOf(List<double> p_all, double p_value)
        {
            return p_all.Count(v => v > p_value) + 1;
        }

        public Reply Leaderboard(string p_regionOrGroup, string p_period)
        {
            DateTime end = _daily[_daily.Count - 1];
            DateTime start = p_period == "1w" ? end.AddDays(-7) : p_period == "1y" ? end.AddYears(-1) : DateTime.MinValue;
            var members = Members(p_regionOrGroup);
            var measures = members.Select(m => Measures(m, start, end)).ToList();
            var list = new JsonArray();
            for (int i = 0; i < members.Count; i++)
            {
                var user = _state.Users.First(u => u.Email == members[i].Email);
                var value = Value(members[i], end);
                var json = new JsonObject
                {
                    ["email"] = user.Email,
                    ["name"] = (user.FirstName + " " + user.LastName).Trim(),
                    ["bio"] = user.Bio ?? string.Empty,
                    ["userGroup"] = string.Empty,
                    ["userGroupName"] = string.Empty,
                    ["contactEmail"] = user.ContactEmail ?? string.Empty,
                    ["additionalInfo"] = new JsonObject { ["initialCash"] = members[i].InitialCash, ["cash"] = Round(value.ownCash), ["marketCap"] = Round(value.marketValue), ["totalBookValue"] = Round(value.bookValue) },
                    ["benchmark"] = new JsonObject { ["risk"] = Round(measures[i]["benchmarkRisk"]), ["cumulativeReturn"] = Round(measures[i]["benchmarkReturn"]), ["averagePeriodicReturn"] = Round(measures[i]["benchmarkAverage"]), ["sharpeRatio"] = Round(measures[i]["benchmarkSharpe"]) }
                };
                foreach (string key in new[] { "beltato", "alpha", "beta", "risk", "return", "sharperatio", "MRAP", "gain", "averagePeriodicReturn" })
                {
                    var all = measures.Select(m => m[key]).ToList();
                    int rank = RankOf(all, measures[i][key]);
                    json[key] = new JsonObject { ["value"] = Round(measures[i][key]), ["ranking"] = rank, ["percentile"] = Round(100.0 * (members.Count - rank + 1) / members.Count) };
                }
                list.Add(json);
            }
            return Ok(new JsonArray(list.OrderBy(m => (int)m["beltato"]["ranking"]).Select(m => m.DeepClone()).ToArray()));
        }

        public Reply UserRank(string p_email, string p_regionOrGroup)
        {
            var members = Members(p_regionOrGroup);
            var master = members.FirstOrDefault(m => m.Email == p_email.ToLowerInvariant());
            if (master == null)
                return Fail(400, "USER_NOT_RANKED");
            DateTime end = _daily[_daily.Count - 1];
            var all = members.Select(m => Measures(m, DateTime.MinValue, end)["beltato"]).ToList();
            double today = Measures(master, DateTime.MinValue, end)["beltato"];
            return Ok(new JsonObject
            {
                ["todayBeltatoNumber"] = Round(today),
                ["lastWeekBeltatoNumber"] = Round(Measures(master, DateTime.MinValue, end.AddDays(-7))["beltato"]),
                ["lastMonthBeltatoNumber"] = Round(Measures(master, DateTime.MinValue, end.AddMonths(-1))["beltato"]),
                ["userRank"] = RankOf(all, today),
                ["lastRank"] = members.Count
            });
        }

        #endregion
    }
}
