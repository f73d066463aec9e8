/*
 * Loads a pinyin-keyed word dictionary from JSON on a background task and answers lookups as JSON
 * strings. Search normalizes the input. A single letter is served from a per-letter cache of
 * ranked candidates; longer input uses the exact key or, if that yields nothing, every key sharing
 * the prefix in the sorted key array. Candidates get user selection counts applied, are
 * deduplicated by word, ranked and cut to the limit. Select and ClearUserStats change those
 * counts, write them to a file and rebuild letter caches. Call EnsureInitialized first; until its
 * task ends, Search and Select return empty or false results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// 拼音搜索服务
    ///
    /// 设计目标：
    ///  1) 字典静态字段 + 静态方法
    ///  2) 启动后台异步加载字典，不阻塞主窗口首屏
    ///  3) 数据格式：{"dict":{"ba":[{"word":"爸","frequency":5188559970},...],...}}
    ///  4) 排序策略：用户选择频次增强 + preferShort 短词优先 +
    ///     preferSingle 单字母输入时单字优先
    ///
    /// 线程安全：
    ///  - 字典只读，构建后不再修改
    ///  - _userStats 用 ReaderWriterLockSlim 保护
    /// </summary>
    public static class PinyinService
    {
        /// <summary>
        /// One dictionary word with its frequency as read from the file; a missing or unconvertible
        /// frequency is stored as 0.
        /// </summary>
        private class Entry
        {
            public string Word;
            public double Frequency;
        }

        /// <summary>
        /// One result row. Only Word, Pinyin and Frequency reach the JSON; the ignored fields hold
        /// ranking state. Pinyin is the dictionary key the word came from, so under prefix search
        /// it can be longer than the input.
        /// </summary>
        public class Candidate
        {
            [JsonProperty("word")]
            public string Word { get; set; }

            [JsonProperty("pinyin")]
            public string Pinyin { get; set; }

            [JsonProperty("frequency")]
            public double Frequency { get; set; }

            /// <summary>
            /// Unboosted dictionary frequency. TrimRaw sorts on this, while ShouldRankBefore
            /// compares the boosted Frequency.
            /// </summary>
            [JsonIgnore]
            public double BaseFreq;

            /// <summary>
            /// Selection count copied in by ApplySelectionAndScore; it stays 0 until that runs.
            /// </summary>
            [JsonIgnore]
            public long Selected;

            /// <summary>
            /// Counted in text elements by MakeCandidate, so a character made of a surrogate pair
            /// still counts as 1.
            /// </summary>
            [JsonIgnore]
            public int WordLen;
        }

        // ---------- 常量 ----------

        private const int SingleLetterCacheLimit = 100;
        /// <summary>
        /// DefaultLimit and MaxLimit are both 100, so Search clamps a limit of 0 or 250 to 100
        /// alike.
        /// </summary>
        private const int DefaultLimit = 100;
        private const int MaxLimit = 100;

        /// <summary>
        /// 用户选择次数的加权系数：频次 = 基础频次 + 选择次数 × 20。
        /// </summary>
        private const double DefaultBoost = 20.0;

        /// <summary>单次选择记录的增量上限</summary>
        private const int MaxDelta = 5;

        // ---------- 内部字典 ----------

        private static Dictionary<string, List<Entry>> _dict;
        /// <summary>
        /// Ordinal-sorted copy of the dictionary keys. All keys sharing a prefix form one
        /// contiguous run that starts at LowerBound(prefix).
        /// </summary>
        private static string[] _sortedKeys;

        /// <summary>用户选择频次（key = pinyin + '\0' + word）</summary>
        private static readonly Dictionary<string, long> _userStats
            = new Dictionary<string, long>(StringComparer.Ordinal);

        /// <summary>
        /// Guards _userStats; search threads read it while Select, ClearUserStats and LoadUserStats
        /// write it.
        /// </summary>
        private static readonly ReaderWriterLockSlim _statsLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Maps a one-character input to at most SingleLetterCacheLimit ranked candidates. Lists
        /// handed in or out are copied, but the Candidate objects inside are shared.
        /// </summary>
        private static readonly Dictionary<string, List<Candidate>> _singleLetterCache
            = new Dictionary<string, List<Candidate>>(StringComparer.Ordinal);
        private static readonly ReaderWriterLockSlim _cacheLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Serializes PersistUserStats so two concurrent writers never share the .tmp file.
        /// </summary>
        private static readonly object _persistLock = new object();
        /// <summary>
        /// InitLock and _initStarted let only the first EnsureInitialized call start the loading
        /// task.
        /// </summary>
        private static readonly object InitLock = new object();
        private static volatile bool _initStarted = false;
        /// <summary>
        /// Set by the loading task after its three steps have run; Search and Select refuse work
        /// while it is false.
        /// </summary>
        private static volatile bool _ready = false;

        /// <summary>
        /// Returns at once and runs on a long-running task. Each step swallows its own exceptions,
        /// so _ready becomes true even when the dictionary file is missing; that is why Search also
        /// checks _dict.
        /// </summary>
        public static void EnsureInitialized(string dictPath, string userStatsPath)
        {
            // Lock-free fast path; the flag is checked again inside the lock so two racing callers
            // cannot both start a task.
            if (_ready || _initStarted) return;
            lock (InitLock) { if (_initStarted) return; _initStarted = true; }

            // Stored before the task starts, because LoadUserStats and every later
            // PersistUserStats read this path.
            _userStatsPath = userStatsPath;
            Task.Factory.StartNew(() => {
                try { LoadDict(dictPath); } catch { }
                try { LoadUserStats(); } catch { }
                try { WarmSingleLetterCache(); } catch { }
                _ready = true;
            }, TaskCreationOptions.LongRunning);
        }

        public static bool IsReady() { return _ready; }

        // ---------- 用户选择频次持久化 ----------

        private static string _userStatsPath;

        /// <summary>
        /// Expects a root object with a "dict" object whose property names are pinyin keys and
        /// whose values are arrays of {word, frequency}. Non-array values, non-object items and
        /// empty words are skipped. A missing file or missing "dict" returns early and leaves _dict
        /// null.
        /// </summary>
        private static void LoadDict(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;

            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 65536))
            using (var sr = new StreamReader(fs))
            using (var reader = new JsonTextReader(sr))
            {
                var root = JObject.Load(reader);
                var dictObj = root["dict"] as JObject;
                if (dictObj == null) return;

                // Built in a local and assigned only at the end, so readers see _dict either null
                // or complete.
                var tmp = new Dictionary<string, List<Entry>>(dictObj.Count, StringComparer.Ordinal);
                foreach (var prop in dictObj.Properties())
                {
                    var arr = prop.Value as JArray;
                    if (arr == null) continue;
                    var list = new List<Entry>(arr.Count);
                    for (int i = 0; i < arr.Count; i++)
                    {
                        var item = arr[i] as JObject;
                        if (item == null) continue;
                        string w = (string)item["word"];
                        if (string.IsNullOrEmpty(w)) continue;
                        double f = 0;
                        var fTok = item["frequency"];
                        if (fTok != null) { try { f = (double)fTok; } catch { f = 0; } }
                        list.Add(new Entry { Word = w, Frequency = f });
                    }
                    // A key whose array yields no valid entries is left out entirely.
                    if (list.Count > 0) tmp[prop.Name] = list;
                }
                _dict = tmp;

                // 预排序 key 列表（用于前缀匹配）
                var keys = new string[tmp.Count];
                int idx = 0;
                foreach (var k in tmp.Keys) keys[idx++] = k;
                // The sort must be ordinal to match the ordinal comparisons in LowerBound and
                // StartsWith; with any other order the prefix scan could stop before the end of
                // the run.
                Array.Sort(keys, StringComparer.Ordinal);
                _sortedKeys = keys;
            }
        }

        /// <summary>
        /// Reads a JSON object mapping stats keys to counts and replaces the in-memory counts under
        /// the write lock. An empty file, null result or any error leaves the existing counts as
        /// they are.
        /// </summary>
        private static void LoadUserStats()
        {
            if (string.IsNullOrEmpty(_userStatsPath) || !File.Exists(_userStatsPath)) return;
            try
            {
                string txt = File.ReadAllText(_userStatsPath);
                if (string.IsNullOrEmpty(txt)) return;
                var dict = JsonConvert.DeserializeObject<Dictionary<string, long>>(txt);
                if (dict == null) return;
                _statsLock.EnterWriteLock();
                try
                {
                    _userStats.Clear();
                    foreach (var p in dict) _userStats[p.Key] = p.Value;
                }
                finally { _statsLock.ExitWriteLock(); }
            }
            catch { /* 回退为空 */ }
        }

        /// <summary>
        /// Copies the counts under the read lock so file I/O never holds _statsLock. It then writes
        /// a .tmp file, deletes the old file and renames; File.Move does not overwrite an existing
        /// target. Errors are swallowed, so counts can then live only in memory.
        /// </summary>
        private static void PersistUserStats()
        {
            if (string.IsNullOrEmpty(_userStatsPath)) return;
            lock (_persistLock)
            {
                try
                {
                    string dir = Path.GetDirectoryName(_userStatsPath);
                    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                        Directory.CreateDirectory(dir);

                    Dictionary<string, long> snapshot;
                    _statsLock.EnterReadLock();
                    try { snapshot = new Dictionary<string, long>(_userStats); }
                    finally { _statsLock.ExitReadLock(); }

                    // A fixed .tmp name beside the target, which is why writes go through
                    // _persistLock.
                    string tmp = _userStatsPath + ".tmp";
                    File.WriteAllText(tmp, JsonConvert.SerializeObject(snapshot));
                    if (File.Exists(_userStatsPath)) File.Delete(_userStatsPath);
                    File.Move(tmp, _userStatsPath);
                }
                catch { /* ignore */ }
            }
        }

        // ---------- 搜索 ----------

        /// <summary>
        /// 搜索候选词。
        /// 排序规则：
        ///  1) 有选择记录的优先，选择次数多的靠前
        ///  2) 短拼音（长度 ≤ 4）时短词优先
        ///  3) 然后按频次降序
        ///  单字母输入时单字优先，结果走缓存
        /// </summary>
        /// <param name="rawInput">原始拼音串（可含空格/单引号，内部会 Normalize）</param>
        /// <param name="limit">返回条数，&le;0 时使用默认 100，最大 100</param>
        public static string Search(string rawInput, int limit)
        {
            // Any exception yields an empty list rather than reaching the caller.
            try
            {
                if (!_ready || _dict == null)       return EmptyResult();

                // Example: " Ni Hao " becomes "nihao"; an empty result returns the empty list.
                string pinyin = NormalizePinyin(rawInput);
                if (pinyin.Length == 0)           return EmptyResult();

                if (limit <= 0)                   limit = DefaultLimit;
                if (limit > MaxLimit)           limit = MaxLimit;

                // 短拼音时短词优先
                bool preferShort = pinyin.Length <= 4;

                // 单字母输入优先走缓存（调用最频繁）
                if (pinyin.Length == 1)
                {
                    List<Candidate> cacheHit;
                    // A hit is already ranked and holds up to 100 items; TryGetSingleLetterCache
                    // cuts it to limit.
                    if (TryGetSingleLetterCache(pinyin, limit, out cacheHit))
                    {
                        // 缓存已排序截断，命中直接返回
                        return Serialize(cacheHit);
                    }

                    // 缓存未命中 → 执行候选聚合 + 选择频次加分 + 排序 + 截断 + 写入缓存
                    var preList = SearchSingleLetter(pinyin, SingleLetterCacheLimit);
                    // A miss is built at the full cache size, not at limit, so the stored list
                    // serves later calls with any limit; only the returned copy is cut. Example:
                    // limit 10 caches 100 and returns the first 10.
                    ApplySelectionAndScore(preList);
                    var cached = RankAndTrim(preList, SingleLetterCacheLimit, true /*preferShort*/, true /*preferSingle*/);
                    SetSingleLetterCache(pinyin, cached);
                    return Serialize(cached.Count > limit ? cached.GetRange(0, limit) : cached);
                }

                // Collects more raw candidates than requested, so deduplication and selection
                // ranking still have enough to choose from.
                int fetchLimit = ComputeFetchLimit(limit);

                // 第一轮：完全匹配
                var result = SearchExact(pinyin, fetchLimit, preferShort);
                // When the exact key has any entries the prefix round never runs, so longer keys
                // sharing the input are not offered.
                if (result.Count > 0)
                {
                    ApplySelectionAndScore(result);
                    return Serialize(RankAndTrim(result, limit, preferShort, false));
                }

                // 第二轮：前缀匹配（选择频次增强 + 排序）
                var prefix = SearchPrefix(pinyin, fetchLimit, preferShort);
                ApplySelectionAndScore(prefix);
                return Serialize(RankAndTrim(prefix, limit, preferShort, false));
            }
            catch
            {
                return EmptyResult();
            }
        }

        /// <summary>
        /// 记录用户选择（常用词优先）
        /// </summary>
        public static string Select(string rawPinyin, string word, int delta)
        {
            try
            {
                // Selections made before loading finishes are dropped and reported as not updated.
                if (!_ready) return ResultUpdated(false);
                string pinyin = NormalizePinyin(rawPinyin);
                if (pinyin.Length == 0 || string.IsNullOrEmpty(word)) return ResultUpdated(false);
                // Clamps delta to 1..5: 0 or negative becomes 1, and 9 becomes 5.
                if (delta <= 0) delta = 1;
                if (delta > MaxDelta) delta = MaxDelta; // 单次上限，防止恶意数据刷频

                // Built from the normalized input, such as "ni" + NUL + word.
                // ApplySelectionAndScore looks up the candidate's dictionary key instead, so a
                // count applies only when the input equals that key.
                string key = StatsKey(pinyin, word);
                _statsLock.EnterWriteLock();
                try
                {
                    long cur;
                    // TryGetValue leaves cur at 0 for a new key, so the first selection stores
                    // delta.
                    _userStats.TryGetValue(key, out cur);
                    _userStats[key] = cur + delta;
                }
                finally { _statsLock.ExitWriteLock(); }

                // Rewrites the whole stats file on every selection.
                PersistUserStats();

                // 选择频次变化后同步刷新首字母对应的缓存
                if (pinyin.Length >= 1)
                    RefreshSingleLetterCache(pinyin.Substring(0, 1));

                return ResultUpdated(true);
            }
            catch
            {
                return ResultUpdated(false);
            }
        }

        /// <summary>清空用户选择频次并刷新单字母缓存</summary>
        public static string ClearUserStats()
        {
            // Has no readiness check. Clearing the cache before rebuilding ensures no letter keeps
            // an order based on the old counts.
            try
            {
                _statsLock.EnterWriteLock();
                try { _userStats.Clear(); }
                finally { _statsLock.ExitWriteLock(); }

                // Writes an empty JSON object, so LoadUserStats also starts empty on the next run.
                PersistUserStats();

                // 统计已清 → 缓存必须同步清，否则前 100 条还卡在旧排序
                _cacheLock.EnterWriteLock();
                try { _singleLetterCache.Clear(); }
                finally { _cacheLock.ExitWriteLock(); }

                // 立即重新预热
                WarmSingleLetterCache();

                return ResultCleared(true);
            }
            catch
            {
                return ResultCleared(false);
            }
        }

        // ---------- 内部工具 ----------

        private static List<Candidate> SearchExact(string pinyin, int limit, bool preferShort)
        {
            // Takes every entry under the exact key, then TrimRaw keeps the best fetchLimit of
            // them.
            var list = new List<Candidate>();

            List<Entry> exact;
            if (_dict.TryGetValue(pinyin, out exact))
            {
                for (int i = 0; i < exact.Count; i++)
                    list.Add(MakeCandidate(exact[i], pinyin));
            }

            return TrimRaw(list, limit, preferShort);
        }

        private static List<Candidate> SearchPrefix(string pinyin, int limit, bool preferShort)
        {
            var list = new List<Candidate>();

            // Walks the run of keys starting with the input and stops at the first key that does
            // not.
            int lo = LowerBound(_sortedKeys, pinyin);
            for (int i = lo; i < _sortedKeys.Length; i++)
            {
                string k = _sortedKeys[i];
                if (!k.StartsWith(pinyin, StringComparison.Ordinal)) break;
                // The exact key is skipped; Search only reaches this round when that key gave
                // nothing.
                if (k == pinyin) continue; // 精确匹配已在上一轮处理

                List<Entry> list2;
                if (!_dict.TryGetValue(k, out list2)) continue;
                for (int j = 0; j < list2.Count; j++)
                    list.Add(MakeCandidate(list2[j], k));

                // Keeps memory bounded: once the list reaches twice the limit it is cut back to
                // the limit. TrimRaw orders by length and base frequency, not selection counts, so
                // an entry cut here never gets boosted.
                if (list.Count >= limit * 2) list = TrimRaw(list, limit, preferShort);
            }

            return TrimRaw(list, limit, preferShort);
        }

        /// <summary>
        /// Fills up to limit candidates in four passes. The first pass takes all single characters
        /// under the exact key, even past limit. Then come single characters under longer keys,
        /// multi-character words under the exact key, and multi-character words under longer keys.
        /// Longer keys are visited in ordinal key order, so when the limit is hit, later keys such
        /// as "zu" lose out to earlier ones such as "za" regardless of frequency.
        /// </summary>
        private static List<Candidate> SearchSingleLetter(string letter, int limit)
        {
            var result = new List<Candidate>(limit * 2);

            // 优先级1：精确命中该字母的单字
            List<Entry> exact;
            if (_dict.TryGetValue(letter, out exact))
            {
                for (int i = 0; i < exact.Count; i++)
                {
                    var c = MakeCandidate(exact[i], letter);
                    if (c.WordLen == 1)
                        result.Add(c); // ★ 全部取，不截断
                }
            }

            // 优先级2：前缀命中的单字
            if (result.Count < limit)
            {
                int lo = LowerBound(_sortedKeys, letter);
                for (int i = lo; i < _sortedKeys.Length && result.Count < limit; i++)
                {
                    string k = _sortedKeys[i];
                    if (!k.StartsWith(letter, StringComparison.Ordinal)) break;
                    if (k == letter) continue; // 已命中，优先级1已收集

                    List<Entry> list2;
                    if (!_dict.TryGetValue(k, out list2)) continue;
                    for (int j = 0; j < list2.Count && result.Count < limit; j++)
                    {
                        var c = MakeCandidate(list2[j], k);
                        if (c.WordLen == 1)
                            result.Add(c);
                    }
                }
            }

            // 优先级3：精确命中的多字词
            if (result.Count < limit)
            {
                if (_dict.TryGetValue(letter, out exact))
                {
                    for (int i = 0; i < exact.Count && result.Count < limit; i++)
                    {
                        var c = MakeCandidate(exact[i], letter);
                        if (c.WordLen > 1)
                            result.Add(c);
                    }
                }
            }

            // 优先级4：前缀命中的多字词
            if (result.Count < limit)
            {
                int lo = LowerBound(_sortedKeys, letter);
                for (int i = lo; i < _sortedKeys.Length && result.Count < limit; i++)
                {
                    string k = _sortedKeys[i];
                    if (!k.StartsWith(letter, StringComparison.Ordinal)) break;
                    if (k == letter) continue;

                    List<Entry> list2;
                    if (!_dict.TryGetValue(k, out list2)) continue;
                    for (int j = 0; j < list2.Count && result.Count < limit; j++)
                    {
                        var c = MakeCandidate(list2[j], k);
                        if (c.WordLen > 1)
                            result.Add(c);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the same list when it fits. Otherwise it sorts in place (shorter words first
        /// when preferShort, then higher BaseFreq, then ordinal word) and returns the first limit
        /// items.
        /// </summary>
        private static List<Candidate> TrimRaw(List<Candidate> list, int limit, bool preferShort)
        {
            if (list.Count <= limit) return list;

            if (preferShort)
            {
                list.Sort((a, b) =>
                {
                    int lc = a.WordLen.CompareTo(b.WordLen);
                    if (lc != 0) return lc;
                    if (a.BaseFreq != b.BaseFreq) return b.BaseFreq.CompareTo(a.BaseFreq);
                    return string.CompareOrdinal(a.Word, b.Word);
                });
            }
            else
            {
                list.Sort((a, b) =>
                {
                    if (a.BaseFreq != b.BaseFreq) return b.BaseFreq.CompareTo(a.BaseFreq);
                    return string.CompareOrdinal(a.Word, b.Word);
                });
            }

            return list.GetRange(0, limit);
        }

        /// <summary>
        /// Example: BaseFreq 1000 with 3 selections gives Frequency 1000 + 3 × 20 = 1060. The value
        /// is recomputed from BaseFreq each time, so repeated calls do not pile up.
        /// </summary>
        private static void ApplySelectionAndScore(List<Candidate> list)
        {
            _statsLock.EnterReadLock();
            try
            {
                for (int i = 0; i < list.Count; i++)
                {
                    long s;
                    _userStats.TryGetValue(StatsKey(list[i].Pinyin, list[i].Word), out s);
                    list[i].Selected = s;
                    // 频次增强：基础频次 + 选择次数 × DefaultBoost
                    list[i].Frequency = list[i].BaseFreq + s * DefaultBoost;
                }
            }
            finally { _statsLock.ExitReadLock(); }
        }

        /// <summary>
        /// 统一排序器：
        ///  - 按词语去重，同一词语保留排序靠前的一条
        ///  - 优先级：preferSingle 时单字优先 → Selected desc → preferShort 时 WordLen asc → Frequency desc → Word asc → Pinyin asc
        /// </summary>
        private static List<Candidate> RankAndTrim(List<Candidate> list, int limit, bool preferShort, bool preferSingle)
        {
            // Keys on the word alone: the same word reached through keys "ha" and "hao" keeps only
            // its better-ranked candidate. Dictionary order is meaningless, so the sort that
            // follows sets the final order.
            if (list.Count == 0) return list;
            // --- 去重开始 ---
            var dedup = new Dictionary<string, Candidate>(list.Count, StringComparer.Ordinal);
            for (int i = 0; i < list.Count; i++)
            {
                var c = list[i];
                Candidate existing;
                // 同一词语只保留排序靠前的一条
                if (!dedup.TryGetValue(c.Word, out existing) || ShouldRankBefore(c, existing, preferShort, preferSingle))
                    dedup[c.Word] = c;
            }
            var deduped = new List<Candidate>(dedup.Values);
            // --- 去重结束 ---
            deduped.Sort((a, b) => ShouldRankBefore(a, b, preferShort, preferSingle) ? -1 : ShouldRankBefore(b, a, preferShort, preferSingle) ? 1 : 0);

            if (deduped.Count > limit) return deduped.GetRange(0, limit);
            return deduped;
        }

        /// <summary>
        /// Order of tests: single character first when preferSingle, then any selection over none,
        /// then the higher count, then the shorter word when preferShort, frequency, word and
        /// pinyin. Frequency is compared only between equal Selected values, which carry the same
        /// boost. So the order there follows BaseFreq, and the boost shows only in the JSON.
        /// </summary>
        private static bool ShouldRankBefore(Candidate a, Candidate b, bool preferShort, bool preferSingle)
        {
            // preferSingle：单字优先（单字母输入时生效）
            if (preferSingle)
            {
                bool aSingle = a.WordLen == 1;
                bool bSingle = b.WordLen == 1;
                if (aSingle != bSingle) return aSingle; // 单字靠前
            }
            // 有选择记录的靠前（无论长短）
            bool aSel = a.Selected > 0;
            bool bSel = b.Selected > 0;
            if (aSel != bSel) return aSel;
            if (a.Selected != b.Selected) return a.Selected > b.Selected;

            if (preferShort && a.WordLen != b.WordLen) return a.WordLen < b.WordLen;
            if (a.Frequency != b.Frequency) return a.Frequency > b.Frequency;
            int wc = string.CompareOrdinal(a.Word, b.Word);
            if (wc != 0) return wc < 0;
            return string.CompareOrdinal(a.Pinyin, b.Pinyin) < 0;
        }

        // ---------- 单字母缓存 ----------

        private static bool TryGetSingleLetterCache(string letter, int limit, out List<Candidate> result)
        {
            // On a hit the caller gets a new list, cut to limit, so it cannot change the cached
            // list itself.
            result = null;
            _cacheLock.EnterReadLock();
            try
            {
                List<Candidate> hit;
                if (!_singleLetterCache.TryGetValue(letter, out hit)) return false;
                result = hit.Count > limit
                    ? hit.GetRange(0, limit)
                    : new List<Candidate>(hit);
                return true;
            }
            finally { _cacheLock.ExitReadLock(); }
        }

        /// <summary>
        /// Stores a copy capped at SingleLetterCacheLimit, so later changes to the caller's list do
        /// not reach the cache.
        /// </summary>
        private static void SetSingleLetterCache(string letter, List<Candidate> list)
        {
            var clone = list.Count > SingleLetterCacheLimit
                ? list.GetRange(0, SingleLetterCacheLimit)
                : new List<Candidate>(list);
            _cacheLock.EnterWriteLock();
            try { _singleLetterCache[letter] = clone; }
            finally { _cacheLock.ExitWriteLock(); }
        }

        /// <summary>
        /// Rebuilds one letter the same way Search does on a miss. Any input other than a single
        /// character is ignored.
        /// </summary>
        private static void RefreshSingleLetterCache(string letter)
        {
            if (string.IsNullOrEmpty(letter) || letter.Length != 1) return;
            var pre = SearchSingleLetter(letter, SingleLetterCacheLimit);
            ApplySelectionAndScore(pre);
            var cached = RankAndTrim(pre, SingleLetterCacheLimit, true, true);
            SetSingleLetterCache(letter, cached);
        }

        /// <summary>
        /// Covers only 'a' to 'z'; other single characters are cached on their first Search.
        /// </summary>
        private static void WarmSingleLetterCache()
        {
            for (char c = 'a'; c <= 'z'; c++)
                RefreshSingleLetterCache(c.ToString());
        }

        /// <summary>
        /// Six times the limit, clamped to 100..2000. Example: limit 10 gives 100, 20 gives 120,
        /// and 100 gives 600.
        /// </summary>
        private static int ComputeFetchLimit(int limit)
        {
            int fetch = limit * 6;
            if (fetch < 100) fetch = 100;
            if (fetch > 2000) fetch = 2000;
            return fetch;
        }

        /// <summary>
        /// Binary search for the first index whose key is ordinally not less than target, or
        /// arr.Length if none is. Example: for ["a","ba","bai","ca"] and "ba" the result is 1.
        /// </summary>
        private static int LowerBound(string[] arr, string target)
        {
            int lo = 0, hi = arr.Length;
            while (lo < hi)
            {
                int mid = (lo + hi) >> 1;
                if (string.CompareOrdinal(arr[mid], target) < 0) lo = mid + 1; else hi = mid;
            }
            return lo;
        }

        /// <summary>
        /// Frequency starts equal to BaseFreq and Selected at 0 until ApplySelectionAndScore runs.
        /// </summary>
        private static Candidate MakeCandidate(Entry e, string pinyin)
        {
            int wl = e.Word == null ? 0 : new StringInfo(e.Word).LengthInTextElements;
            return new Candidate
            {
                Word = e.Word,
                Pinyin = pinyin,
                BaseFreq = e.Frequency,
                Frequency = e.Frequency,
                Selected = 0L,
                WordLen = wl,
            };
        }

        // -------- 序列化 --------

        private static string NormalizePinyin(string input)
        {
            // Removes only ASCII spaces and apostrophes and lowercases invariantly. Example: "
            // Ni'Hao " becomes "nihao".
            if (string.IsNullOrEmpty(input)) return string.Empty;
            // 去除空格/单引号分隔符并转小写
            return input.Trim().Replace(" ", string.Empty).Replace("'", string.Empty).ToLowerInvariant();
        }

        /// <summary>
        /// A NUL separator keeps pinyin and word apart inside the key.
        /// </summary>
        private static string StatsKey(string pinyin, string word)
        {
            return pinyin + "\0" + word;
        }

        /// <summary>
        /// 以 {resultCode, resultMsg, data:{list:[...]}} 结构返回。
        /// 兼容前端 d.data.list.length 的读取方式。
        /// </summary>
        private static string Serialize(List<Candidate> candidates)
        {
            // A null list serializes as an empty array, matching EmptyResult.
            return Newtonsoft.Json.JsonConvert.SerializeObject(
                new { resultCode = 0, resultMsg = "success", data = new { list = candidates ?? new List<Candidate>() } });
        }

        private static string EmptyResult()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(
                new { resultCode = 0, resultMsg = "success", data = new { list = new List<Candidate>() } });
        }

        /// <summary>
        /// resultCode stays 0 and resultMsg "success" even when ok is false; the outcome is
        /// reported only through the updated flag, and the same holds for ResultCleared.
        /// </summary>
        private static string ResultUpdated(bool ok)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(
                new { resultCode = 0, resultMsg = "success", data = new { updated = ok } });
        }

        private static string ResultCleared(bool ok)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(
                new { resultCode = 0, resultMsg = "success", data = new { cleared = ok } });
        }
    }
}
