/*
 * Maps English game text to Russian through six case-insensitive lookup tables, and offers one
 * reverse search from a Russian card name back to its English key. Each public Translate method
 * trims its input and looks the key up in one or more tables. When nothing matches it hands back
 * the text it was given, so callers can pass any string through without checking first. UI text
 * goes through a longer fallback chain: exact matches in several tables, then line-by-line
 * translation for multi-line text, then a lookup with whitespace collapsed, and finally a few
 * prefix patterns. The tables are private static readonly dictionaries that the shown methods only
 * read.
 */
using System;
using System.Collections.Generic;

namespace ChaosRuPack.Localization;

/// <summary>
/// Переводит названия, описания, единицы статистики и простые фразы карт на русский.
/// Названия карт возвращаются заглавными (так же, как в игре по умолчанию).
/// </summary>
public static class RussianCardTranslator
{
    /// <summary>
    /// Looks up the trimmed name in CardNames ignoring case, so "quick shot " and "QUICK SHOT" give
    /// the same Russian title. Null, blank or unknown input comes back untouched, including any
    /// surrounding whitespace, because the original argument is returned rather than the trimmed
    /// key.
    /// </summary>
    public static string TranslateCardName(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return name;
        var key = name.Trim();
        if (CardNames.TryGetValue(key, out var ru))
            return ru;
        return name;
    }

    public static string TranslateDescription(string description)
    {
        if (string.IsNullOrWhiteSpace(description)) return description;
        // CRLF is folded to LF before the lookup because multi-line keys in CardDescriptions use a
        // bare newline. Without this step, "Shooting costs 10HP\r\nRemoves shooting cooldown"
        // would miss its entry. Spacing inside the text is not normalized, so a variant with a
        // space before the newline matches only because it has its own row.
        var key = description.Trim().Replace("\r\n", "\n");
        if (CardDescriptions.TryGetValue(key, out var ru))
            return ru;
        return description;
    }

    /// <summary>
    /// Uses the same trim-then-lookup pattern against StatNames. Short and long forms such as "DMG"
    /// and "Damage" are separate keys that map to one label.
    /// </summary>
    public static string TranslateStatName(string stat)
    {
        if (string.IsNullOrWhiteSpace(stat)) return stat;
        var key = stat.Trim();
        if (StatNames.TryGetValue(key, out var ru))
            return ru;
        return stat;
    }

    /// <summary>
    /// Translates only a whole amount phrase such as "A bunch more" through SimpleAmounts. Numbers
    /// with units are left as they are here; TranslateStatAmount handles those.
    /// </summary>
    public static string TranslateSimpleAmountString(string simpleText)
    {
        if (string.IsNullOrWhiteSpace(simpleText)) return simpleText;
        var key = simpleText.Trim();
        if (SimpleAmounts.TryGetValue(key, out var ru))
            return ru;
        return simpleText;
    }

    /// <summary>
    /// Строка в стиле Simple Amounts или число с единицей "s" / "m".
    /// </summary>
    public static string TranslateStatAmount(string amount)
    {
        if (string.IsNullOrWhiteSpace(amount)) return amount;
        var t = amount.Trim();
        // Simple amount phrases are tried first, so "More" gives "Больше" and never reaches the
        // unit rewrite below.
        if (SimpleAmounts.TryGetValue(t, out var ru))
            return ru;

        // Only a bare number with an s or m suffix is rewritten. "2.5s" becomes "2.5с", and
        // because of IgnoreCase "-3M" becomes "-3м". The ^ and $ anchors leave "2.5 s" (with a
        // space) or "2.5s extra" unchanged. Once the first replacement fires, the text ends in a
        // Cyrillic letter, so the second pattern cannot also match.
        t = System.Text.RegularExpressions.Regex.Replace(t, @"^([+-]?\d+(?:\.\d+)?)s$", "$1с", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        t = System.Text.RegularExpressions.Regex.Replace(t, @"^([+-]?\d+(?:\.\d+)?)m$", "$1м", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        // Unlike the other Translate methods, a miss here returns the trimmed text, not the
        // original argument.
        return t;
    }

    /// <summary>
    /// Checks GameMessages before UiTexts. TranslateUIText uses the reverse order, so a key placed
    /// in both tables would translate differently depending on which entry point the caller uses.
    /// </summary>
    public static string TranslateGameMessage(string msg)
    {
        if (string.IsNullOrWhiteSpace(msg)) return msg;
        var key = msg.Trim();
        if (GameMessages.TryGetValue(key, out var ru))
            return ru;
        if (UiTexts.TryGetValue(key, out var ui))
            return ui;
        return msg;
    }

    /// <summary>
    /// Resolves arbitrary label text in stages. First it tries an exact trimmed match against
    /// UiTexts, GameMessages and SimpleAmounts, in that order. Multi-line text is then translated
    /// line by line, and whatever is left goes to the single-line fallback rules in
    /// TranslateSingleLineUI.
    /// </summary>
    public static string TranslateUIText(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return raw;

        var key = raw.Trim();
        if (UiTexts.TryGetValue(key, out var exact))
            return exact;
        if (GameMessages.TryGetValue(key, out var msg))
            return msg;
        if (SimpleAmounts.TryGetValue(key, out var amount))
            return amount;

        // The newline test uses the trimmed key, so a text whose only newline is leading or
        // trailing skips the per-line path and is handled as one line. The split works on raw, so
        // untranslated lines keep their exact original characters.
        if (key.IndexOf('\n') >= 0)
        {
            // For "PRESS JUMP\r\nTO JOIN", the exact lookup above misses because of the CR. After
            // folding, the lines "PRESS JUMP" and "TO JOIN" each hit UiTexts, and the joined
            // result is "НАЖМИ ПРЫЖОК\nЧТОБЫ ВОЙТИ". The output always uses LF, even when the
            // input used CRLF.
            var lines = raw.Replace("\r\n", "\n").Split('\n');
            var anyChange = false;
            for (var i = 0; i < lines.Length; i++)
            {
                var translated = TranslateSingleLineUI(lines[i]);
                // An ordinal comparison detects any change at all; a line that translates to
                // itself does not count as changed.
                if (!string.Equals(translated, lines[i], StringComparison.Ordinal))
                {
                    lines[i] = translated;
                    anyChange = true;
                }
            }

            // If no single line changed, the whole text is retried as one line.
            // TranslateSingleLineUI turns every whitespace run, newlines included, into one space,
            // so "QUICK\nMATCH" fails line by line but matches "QUICK MATCH" there.
            if (anyChange)
                return string.Join("\n", lines);
        }

        return TranslateSingleLineUI(raw);
    }

    /// <summary>
    /// Last-stage matcher for one line: exact keys first, then the key with whitespace collapsed,
    /// then three prefix rules. Input that matches nothing comes back as the original untrimmed
    /// string. A matched dictionary value replaces the whole line, including its surrounding
    /// spaces.
    /// </summary>
    private static string TranslateSingleLineUI(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return raw;

        var key = raw.Trim();
        if (UiTexts.TryGetValue(key, out var exact))
            return exact;
        if (GameMessages.TryGetValue(key, out var msg))
            return msg;

        // Collapsing lets any spacing reduce to the single-spaced form. "PRESS      [A]    TO
        // JOIN", with any number of spaces, becomes "PRESS [A] TO JOIN" and matches that entry.
        var normalized = System.Text.RegularExpressions.Regex.Replace(key, @"\s+", " ");
        if (UiTexts.TryGetValue(normalized, out var normalizedMatch))
            return normalizedMatch;

        // The length cap of 10 leaves at most five characters after "Team ". So "Team 1" gives
        // "Команда 1", while longer text such as "Team Deathmatch" (15 characters) is not
        // rewritten here. The bare word "TEAM" never reaches this point because the exact lookup
        // catches it first.
        if (normalized.StartsWith("Team ", StringComparison.OrdinalIgnoreCase) && normalized.Length <= 10)
            return "Команда " + normalized.Substring(5);
        // The prefix is matched ignoring case, but the variable tail is kept as written.
        // "Connecting to EU" becomes "Подключение к EU" and "Ping: 42" becomes "Пинг: 42". The
        // tail comes from the collapsed text, so its inner spacing is reduced to single spaces.
        if (normalized.StartsWith("Connecting to ", StringComparison.OrdinalIgnoreCase))
            return "Подключение к " + normalized.Substring("Connecting to ".Length);
        if (normalized.StartsWith("Ping: ", StringComparison.OrdinalIgnoreCase))
            return "Пинг: " + normalized.Substring("Ping: ".Length);

        return raw;
    }

    /// <summary>
    /// Keys are English card titles in mixed case. The comparer ignores case, so adding a key that
    /// equals an existing one apart from case makes the initializer's Add throw when the class is
    /// first used. Several keys share one Russian value, for instance RICCOCHET and RICOCHET, or
    /// FASTBALL and FAST BALL. This matters for the reverse search in TryGetEnglishCardName.
    /// </summary>
    private static readonly Dictionary<string, string> CardNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        { "QUICK SHOT", "БЫСТРЫЙ ВЫСТРЕЛ" },
        { "EXPLOSIVE BULLET", "ВЗРЫВНАЯ ПУЛЯ" },
        { "HOMING", "САМОНАВЕДЕНИЕ" },
        { "HUGE", "ГИГАНТ" },
        { "Fast forward", "УСКОРЕНИЕ" },
        { "DAZZLE", "ОГЛУШЕНИЕ" },
        { "MAYHEM", "БЕЗУМИЕ" },
        { "POISON", "ЯД" },
        { "PHOENIX", "ФЕНИКС" },
        { "RICCOCHET", "РИКОШЕТ" },
        { "RICOCHET", "РИКОШЕТ" },
        { "WIND UP", "РАСКРУТКА" },
        { "CAREFUL PLANNING", "ТОЧНЫЙ РАСЧЁТ" },
        { "BOUNCY", "ПРЫГУЧАЯ ПУЛЯ" },
        { "DRILL AMMO", "БУРОВЫЕ ПАТРОНЫ" },
        { "ECHO", "ЭХО" },
        { "SNEAKY", "ХИТРАЯ ПУЛЯ" },
        { "SCAVENGER", "МАРОДЁР" },
        { "TASTE OF BLOOD", "ВКУС КРОВИ" },
        { "SHIELDS UP", "ЩИТЫ ВВЕРХ" },
        { "Refresh", "ОБНОВЛЕНИЕ" },
        { "DEFENDER", "ЗАЩИТНИК" },
        { "BUCKSHOT", "КАРТЕЧЬ" },
        { "TANK", "ТАНК" },
        { "TOXIC CLOUD", "ТОКСИЧНОЕ ОБЛАКО" },
        { "TIMED DETONATION", "ЧАСОВАЯ БОМБА" },
        { "FASTBALL", "ФАСТБОЛ" },
        { "FAST BALL", "ФАСТБОЛ" },
        { "CHILLING PRESENCE", "ЛЕДЯНАЯ АУРА" },
        { "Target BOUNCE", "ПРИЦЕЛЬНЫЙ ОТСКОК" },
        { "Demonic pact", "СДЕЛКА С ДЬЯВОЛОМ" },
        { "BIG BULLET", "БОЛЬШАЯ ПУЛЯ" },
        { "GROW", "РОСТ" },
        { "CHASE", "ПОГОНЯ" },
        { "STEADY SHOT", "ТВЁРДАЯ РУКА" },
        { "QUICK RELOAD", "БЫСТРАЯ ЗАРЯДКА" },
        { "PARASITE", "ПАРАЗИТ" },
        { "TRICKSTER", "ТРИКСТЕР" },
        { "GLASS CANNON", "ХРУСТАЛЬНАЯ ПУШКА" },
        { "BARRAGE", "ШКВАЛ ОГНЯ" },
        { "BRAWLER", "ВЫШИБАЛА" },
        { "DECAY", "РАСПАД" },
        { "THRUSTER", "УСКОРИТЕЛЬ" },
        { "COLD BULLETS", "ЛЕДЯНЫЕ ПУЛИ" },
        { "LIFESTEALER", "ПОХИТИТЕЛЬ ЖИЗНИ" },
        { "COMBINE", "СИНТЕЗ" },
        { "PRISITNE PERSEVERENCE", "СТОЙКОСТЬ" },
        { "PRISTINE PERSEVERANCE", "СТОЙКОСТЬ" },
        { "REMOTE", "РАДИОУПРАВЛЕНИЕ" },
        { "LEECH", "ПИЯВКА" },
        { "ABYSSAL COUNTDOWN", "ЗОВ БЕЗДНЫ" },
        { "SPRAY", "ПУЛЕМЁТ" },
        { "BURST", "ОЧЕРЕДЬ" },
        { "OVERPOWER", "ПЕРЕГРУЗКА" },
        { "SAW", "ПИЛА" },
        { "EMPOWER", "УСИЛЕНИЕ" },
        { "FROST SLAM", "МОРОЗНЫЙ УДАР" },
        { "RADAR SHOT", "РАДАРНЫЙ ВЫСТРЕЛ" },
        { "TELEPORT", "ТЕЛЕПОРТ" },
        { "Implode", "ИМПЛОЗИЯ" },
        { "RADIANCE", "СИЯНИЕ" },
        { "Shockwave", "УДАРНАЯ ВОЛНА" },
        { "TACTICAL RELOAD", "ТАКТИЧЕСКАЯ ЗАРЯДКА" },
        { "Healing field", "ПОЛЕ ИСЦЕЛЕНИЯ" },
        { "STATIC FIELD", "СТАТИЧЕСКОЕ ПОЛЕ" },
        { "EMP", "ЭМИ" },
        { "BOMBS AWAY", "БОМБОМЕТАНИЕ" },
        { "SHIELD CHARGE", "РЫВОК СО ЩИТОМ" },
        { "SUPERNOVA", "СВЕРХНОВАЯ" },
        { "SILENCE", "БЕЗМОЛВИЕ" },
        { "Ricochet Surge", "ИМПУЛЬСНЫЙ РИКОШЕТ" },
        { "Phase Blink", "ФАЗОВЫЙ СКАЧОК" },
        { "Gravity Tether", "ГРАВИ-ПРИВЯЗЬ" },
        { "Berserker's Gambit", "ГАМБИТ БЕРСЕРКА" },
        { "Kinetic Charger", "КИНЕТИЧЕСКИЙ ЗАРЯД" },
        { "Echo Chamber", "ЭХО-ПАТРОННИК" },
        { "Backstab Anomaly", "УДАР В СПИНУ" },
        { "Super Grow", "СУПЕР УСИЛЕНИЕ" },
        { "Super Drill", "СУПЕР ДРЕЛЬ" },
        { "Super Glass Cannon", "СУПЕР ХРУСТАЛЬНАЯ ПУШКА" },
        { "Super Wind Up", "СУПЕР РАСКРУТКА" },
        { "Ultra Laser", "УЛЬТРА-ЛАЗЕР" },
        { "Anti Laser", "АНТИ-ЛАЗЕР" },
    };

    /// <summary>
    /// Keys hold the full English description with LF line breaks. Lookups trim and fold CRLF but
    /// do not collapse inner spaces, so a variant with different spacing needs its own entry, as
    /// the two toxic cloud rows show.
    /// </summary>
    private static readonly Dictionary<string, string> CardDescriptions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        { "Bullet explodes on impact", "Пули взрываются при попадании" },
        { "Bullets home towards visible targets", "Пули самонаводятся на видимых врагов" },
        { "Bullets keep the default trajectory", "Пули летят по прямой траектории" },
        { "Bullets stun the oponent multiple times", "Пули многократно оглушают врага" },
        { "Bullets deal damage over 3 seconds", "Пули наносят урон в течение 3 секунд" },
        { "Respawn once on death", "Возрождает один раз после смерти" },
        { "Bullets lose half of their speed when they bounce", "Пули теряют половину скорости при отскоке" },
        { "Blocking triggers another, delayed block", "Блок вызывает второй отложенный блок" },
        { "Bullets avoid the ground", "Пули огибают землю и препятствия" },
        { "Dealing damage reloads your weapon", "Нанесение урона мгновенно перезаряжает оружие" },
        { "+50% movement speed 3s after dealing DMG", "+50% к скорости бега на 3 сек. после нанесения урона" },
        { "Firing your last bullet triggers a block.\nDisabled continuous reloading.", "Последний патрон в обойме активирует блок.\nОтключает авто-перезарядку." },
        { "You get block back when deal damage", "Нанесение урона сбрасывает перезарядку блока" },
        { "Adds a shotgun vibe to your attack", "Превращает выстрел в залп дробовика" },
        { "Bullets spawn a poison cloud on impact. \nClouds deal damage and slow.", "Пули создают ядовитое облако при ударе.\nОблако наносит урон и замедляет." },
        { "Bullets spawn a poison cloud on impact.\nClouds deal damage and slow.", "Пули создают ядовитое облако при ударе.\nОблако наносит урон и замедляет." },
        { "Bullets spawn bombs that explode after half a second", "Пули создают бомбы, взрывающиеся через 0.5 сек." },
        { "Slightly slow nearby enemies", "Слегка замедляет врагов поблизости" },
        { "Bullets aim for visible targets when bouncing", "При отскоке пули наводятся на видимых врагов" },
        { "Shooting costs 10HP\nRemoves shooting cooldown", "Выстрел отнимает 10 HP.\nУбирает задержку между выстрелами." },
        { "Bigger bullets", "Увеличивает размер и мощь пуль" },
        { "Bullets gets more damage over time when travelling", "Чем дольше летит пуля, тем выше её урон" },
        { "+60% movement when moving towards the opponent", "+60% к скорости при движении в сторону врага" },
        { "Bullets deal damage over 5 seconds", "Пули наносят растянутый урон за 5 секунд" },
        { "Bullets deal 80% more DMG per bounce", "Каждый отскок увеличивает урон пули на 80%" },
        { "Fire many bullets at the same time", "Выпускает веер пуль одновременно" },
        { "+200% HP 3s after dealing DMG", "+200% HP на 3 секунды после нанесения урона" },
        { "Damage done to you is dealt over 4 seconds", "Получаемый урон растягивается на 4 секунды" },
        { "Bullets have thrusters that push targets", "Пули снабжены двигателями и сильно толкают цель" },
        { "Steal hp from your opponent when near", "Вытягивает здоровье из врагов поблизости" },
        { "+400% HP when above 90% HP", "+400% HP, пока ваше здоровье выше 90%" },
        { "Steer bullet with right stick / mouse", "Пулями можно управлять курсором мыши / стиком" },
        { "Stand still to summon dark powers", "Стойте на месте, чтобы призвать тёмную сферу" },
        { "Multiple bullets are fired in a sequence", "Выпускает очередь из нескольких пуль подряд" },
        { "Deal 15% of your max HP to enemies around you when you block", "При блоке наносит врагам вокруг урон, равный 15% вашего макс. HP" },
        { "Blocking spawns a saw around you for a short while", "Блок ненадолго создаёт циркулярную пилу вокруг вас" },
        { "Blocking increases the damage and speed of your next shot.\nThe shot also triggers any on block abilities where it lands.", "Блок усиливает и ускоряет следующий выстрел.\nТочка попадания также активирует все эффекты блока." },
        { "Slows enemies around you when you block", "Замедляет врагов вокруг вас при блоке" },
        { "Blocking scans the area for enemies. You automatically shoot any enemy found.", "Блок сканирует область и автоматически стреляет в найденного врага" },
        { "Blocking teleports you forward", "Блок телепортирует вас вперёд" },
        { "Blocking pulls enemies towards you", "Блок притягивает врагов к вам" },
        { "Spawn damaging sun waves when reloading.\nThe rate increases during the reload sequence.", "Во время перезарядки испускает солнечные волны урона" },
        { "Blocking pushes enemies away", "Блок отталкивает врагов ударной волной" },
        { "Blocking reloads your weapon", "Блок мгновенно перезаряжает оружие" },
        { "Blocking creates a healing field", "Блок создаёт исцеляющее поле" },
        { "Blocking creates a field that slows and deals damage", "Блок создаёт поле, которое замедляет и ранит врагов" },
        { "Blocking spawns a ring of slowing projectiles", "Блок выпускает кольцо замедляющих снарядов" },
        { "Spawn a bunch of small bombs around you when you block", "Блок разбрасывает связку бомб вокруг вас" },
        { "Blocking launches you forward and gives you a second automatic block upon ending the charge", "Блок бросает вас вперёд и даёт второй блок в конце рывка" },
        { "Spawns a field that pulls enemies in and stuns after a while", "Создаёт сверхновую, которая стягивает и оглушает врагов" },
        { "Blocking silences enemies nearby", "Блок накладывает безмолвие на ближайших врагов" },
    };

    /// <summary>
    /// Stat labels. Matching ignores case only, so "bullet speed" hits but "Bullet  speed" with two
    /// spaces does not.
    /// </summary>
    private static readonly Dictionary<string, string> StatNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        { "Bullet speed", "Скорость пули" },
        { "Projectile speed", "Скорость снаряда" },
        { "Reload time", "Перезарядка" },
        { "Reload speed", "Скор. зарядки" },
        { "ATKSPD", "Скорострельность" },
        { "Attack Speed", "Скорострельность" },
        { "DMG", "Урон" },
        { "Damage", "Урон" },
        { "Splash DMG", "Урон по области" },
        { "HP", "Здоровье" },
        { "Health", "Здоровье" },
        { "Max HP", "Макс. здоровье" },
        { "Bullet bounces", "Отскоки пуль" },
        { "Bullet bounce", "Отскок пули" },
        { "Bounces", "Отскоки пуль" },
        { "Bullet", "Пуля" },
        { "Bullets", "Пули" },
        { "Bullets drill through walls", "Бурение стен" },
        { "Block cooldown", "Откат блока" },
        { "Life steal", "Вампиризм" },
        { "AMMO", "Патроны" },
        { "Bullet slow", "Замедление" },
        { "Movement speed", "Скорость бега" },
        { "Move Speed", "Скорость бега" },
        { "Bounce DMG & Speed", "Бонус за отскок" },
        { "Blink Distance", "Дальность скачка" },
        { "Gravity Pull", "Притяжение" },
        { "Low HP Bonus", "Бонус на лоу-HP" },
        { "Max Charge Bonus", "Заряд в беге" },
        { "Echo Shot DMG", "Урон эхо-пули" },
        { "Backstab Chance", "Удар в спину" },
        { "Bullet Growth", "Рост пули в полёте" },
        { "Wall Drilling", "Сквозное бурение" },
        { "Max HP Lock", "Лимит здоровья" },
        { "Spin-Up Fire Rate", "Разгон очереди" },
        { "Knockback", "Отбрасывание" }
    };

    /// <summary>
    /// Shared by TranslateSimpleAmountString, TranslateStatAmount and TranslateUIText. Several
    /// English phrases map to the same Russian word; for example, "More" and "Some" both give
    /// "Больше".
    /// </summary>
    private static readonly Dictionary<string, string> SimpleAmounts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        { "Slightly more", "Чуть больше" },
        { "More", "Больше" },
        { "A bunch more", "Гораздо больше" },
        { "A bunch of", "Много" },
        { "A little bit of", "Немного" },
        { "A lot of", "Много" },
        { "Some", "Больше" },
        { "A huge amount of", "Огромный бонус" },
        { "Slightly lower", "Чуть меньше" },
        { "Lower", "Меньше" },
        { "A lot lower", "Гораздо меньше" },
        { "Smaller", "Меньше" },
        { "Slightly smaller", "Чуть меньше" },
        { "Less", "Меньше" },
        { "Slightly less", "Чуть меньше" }
    };

    /// <summary>
    /// Round and match banners, checked first by TranslateGameMessage and second, after UiTexts, by
    /// TranslateUIText and TranslateSingleLineUI.
    /// </summary>
    private static readonly Dictionary<string, string> GameMessages = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        { "HALF ORANGE", "ПОЛОВИНА — ОРАНЖЕВЫЕ" },
        { "ROUND ORANGE", "РАУНД — ОРАНЖЕВЫЕ" },
        { "HALF BLUE", "ПОЛОВИНА — СИНИЕ" },
        { "ROUND BLUE", "РАУНД — СИНИЕ" },
        { "PICK PHASE", "ВЫБОР КАРТ" },
        { "ORANGE WINS!", "ПОБЕДА ОРАНЖЕВЫХ!" },
        { "BLUE WINS!", "ПОБЕДА СИНИХ!" },
        { "TIE", "НИЧЬЯ" },
        { "DRAW", "НИЧЬЯ" },
    };

    /// <summary>
    /// Menu and lobby labels. Some keys contain inner newlines or runs of spaces, and those match
    /// only through the exact lookups. The collapsed-whitespace lookup can reach only keys written
    /// with single spaces.
    /// </summary>
    private static readonly Dictionary<string, string> UiTexts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        { "VERSUS", "СРАЖЕНИЕ" },
        { "ONLINE", "ОНЛАЙН" },
        { "LOCAL", "ЛОКАЛЬНО" },
        { "SANDBOX", "ПЕСОЧНИЦА" },
        { "[GameMode] Sandbox", "ПЕСОЧНИЦА" },
        { "Playground mode", "Режим тренировки и теста карт" },
        { "A sandbox mode where you can play around, test cards and shoot dummies.", "Режим песочницы, где можно свободно тестировать любые карты и сборки." },
        { "TWITCH MATCHMAKING", "TWITCH МАТЧМЕЙКИНГ" },
        { "OPTIONS", "НАСТРОЙКИ" },
        { "MODS", "МОДЫ" },
        { "CREDITS", "АВТОРЫ" },
        { "QUIT", "ВЫХОД" },
        { "QUIT GAME", "ВЫЙТИ ИЗ ИГРЫ" },
        { "RESUME", "ПРОДОЛЖИТЬ" },
        { "MAIN MENU", "ГЛАВНОЕ МЕНЮ" },
        { "BACK", "НАЗАД" },
        { "<- Back", "<- Назад" },
        { "BACK(short)", "НАЗАД" },
        { "CONTINUE", "ПРОДОЛЖИТЬ" },
        { "CONTINUE?", "ПРОДОЛЖИТЬ?" },
        { "DONE", "ГОТОВО" },
        { "YES", "ДА" },
        { "NO", "НЕТ" },
        { "ON", "ВКЛ" },
        { "OFF", "ВЫКЛ" },
        { "LOCKED", "ЗАКРЫТО" },
        { "INVITE FRIEND", "ПРИГЛАСИТЬ ДРУГА" },
        { "INVITE", "ПРИГЛАСИТЬ" },
        { "QUICK MATCH", "БЫСТРЫЙ МАТЧ" },
        { "QUICKMATCH", "БЫСТРЫЙ МАТЧ" },
        { "HOST", "СОЗДАТЬ ИГРУ" },
        { "SEARCHING", "ПОИСК..." },
        { "SEARCHING...", "ПОИСК..." },
        { "MATCH FOUND", "МАТЧ НАЙДЕН" },
        { "WAITING", "ОЖИДАНИЕ" },
        { "WAITING...", "ОЖИДАНИЕ..." },
        { "WAITING FOR PLAYERS", "ОЖИДАНИЕ ИГРОКОВ" },
        { "WAITING FOR PLAYERS...", "ОЖИДАНИЕ ИГРОКОВ..." },
        { "REGION", "РЕГИОН" },
        { "Trying to connect to photon", "Подключение к серверу..." },
        { "Is connected", "Подключено" },
        { "PRESS JUMP", "НАЖМИ ПРЫЖОК" },
        { "TO JOIN", "ЧТОБЫ ВОЙТИ" },
        { "PRESS JUMP\nTO JOIN", "НАЖМИ ПРЫЖОК\nЧТОБЫ ВОЙТИ" },
        { "PRESS [SPACE] TO JOIN", "НАЖМИ [SPACE] ДЛЯ ВХОДА" },
        { "PRESS [A] TO JOIN", "НАЖМИ [A] ДЛЯ ВХОДА" },
        { "PRESS      [A]           TO JOIN", "НАЖМИ [A] ДЛЯ ВХОДА" },
        { "PRESS      [A]          TO JOIN", "НАЖМИ [A] ДЛЯ ВХОДА" },
        { "PRESS [SPACE] WHEN READY", "НАЖМИ [SPACE] КОГДА ГОТОВ" },
        { "PRESS [START] WHEN READY", "НАЖМИ [START] КОГДА ГОТОВ" },
        { "PRESS [SPACE] TO START", "НАЖМИ [SPACE] ДЛЯ СТАРТА" },
        { "PRESS [A] TO START", "НАЖМИ [A] ДЛЯ СТАРТА" },
        { "READY", "ГОТОВ" },
        { "NOT READY", "НЕ ГОТОВ" },
        { "JOIN/READY", "ВОЙТИ / ГОТОВ" },
        { "UNREADY/LEAVE", "ОТМЕНА / ВЫЙТИ" },
        { "TEAM", "КОМАНДА" },
        { "TEAM(short)", "КОМ." },
        { "CHANGE TEAM", "СМЕНИТЬ КОМАНДУ" },
        { "select team", "выбери команду" },
        { "Deathmatch", "Каждый за себя" },
        { "Free For All Deathmatch. Last player standing wins.", "Каждый за себя. Побеждает последний выживший игрок." },
        { "Team Deathmatch", "Командный бой" },
        { "Team Deathmatch. Last team standing wins.", "Командный бой. Побеждает последняя выжившая команда." },
        { "Game Modes", "Режимы игры" },
        { "Arms Race", "Гонка вооружений" },
        { "GameMode] Arms race", "Гонка вооружений" },
        { "[GameMode] Arms race", "Гонка вооружений" },
        { "EDIT CHARACTER", "ПЕРСОНАЖ" },
        { "SELECT CHARACTER", "ВЫБРАТЬ" },
        { "FACE", "ЛИЦО" },
        { "EYES", "ГЛАЗА" },
        { "MOUTH", "РОТ" },
        { "MOUTHS", "РОТ" },
        { "DETAIL", "ДЕТАЛЬ" },
        { "DETAIL 1", "ДЕТАЛЬ 1" },
        { "DETAIL 2", "ДЕТАЛЬ 2" },
        { "DETAIL1", "ДЕТАЛЬ 1" },
        { "DETAIL2", "ДЕТАЛЬ 2" },
        { "TO EDIT", "ИЗМЕНИТЬ" },
        { "TO MOVE ITEMS", "ДВИГАТЬ ДЕТАЛИ" },
        { "TO SAVE", "СОХРАНИТЬ" },
        { "MASTER VOLUME", "ОБЩАЯ ГРОМКОСТЬ" },
        { "SFX VOLUME", "ГРОМКОСТЬ ЗВУКОВ" },
        { "SFX", "ЗВУКИ" },
        { "MUSIC VOLUME", "ГРОМКОСТЬ МУЗЫКИ" },
        { "RESOLUTION", "РАЗРЕШЕНИЕ" },
        { "FULLSCREEN", "ПОЛНЫЙ ЭКРАН" },
        { "WINDOWED", "В ОКНЕ" },
        { "V-SYNC", "ВЕРТ. СИНХРОНИЗАЦИЯ" },
        { "VSYNC", "ВЕРТ. СИНХРОНИЗАЦИЯ" },
        { "BLOOM", "СВЕЧЕНИЕ (BLOOM)" },
        { "CONTROLS", "УПРАВЛЕНИЕ" },
        { "SHOW CARD STAT NUMBERS", "ПОКАЗЫВАТЬ ЦИФРЫ ХАРАКТЕРИСТИК" },
        { "LEFT STICK AIMING", "ПРИЦЕЛ ЛЕВЫМ СТИКОМ" },
        { "Aim with left stick", "Прицел левым стиком" },
        { "LOCK AIMING TO 8 DIRECTION (MOUSE)", "ПРИВЯЗКА ПРИЦЕЛА К 8 НАПРАВЛЕНИЯМ (МЫШЬ)" },
        { "LOCK AIMING TO 8 DIRECTION (CONTROLLER)", "ПРИВЯЗКА ПРИЦЕЛА К 8 НАПРАВЛЕНИЯМ (ГЕЙМПАД)" },
        { "MOD OPTIONS", "НАСТРОЙКИ МОДОВ" },
        { "Mod Options:", "Настройки модов:" },
        { "UnboundLib Options", "Настройки UnboundLib" },
        { "Rounds With Friends Options", "Настройки Rounds With Friends" },
        { "Toggle Cards", "Вкл / Выкл Карты" },
        { "Toggle Levels", "Вкл / Выкл Уровни" },
        { "Toggle", "Переключить" },
        { "ALL MODS SYNCED", "ВСЕ МОДЫ СИНХРОНИЗИРОВАНЫ" },
        { "Enable All", "Включить все" },
        { "Disable All", "Выключить все" },
        { "END MATCH", "ЗАВЕРШИТЬ МАТЧ" },
        { "REMATCH", "РЕВАНШ" },
        { "SHOOT THE CARDS TO PICK THEM", "СТРЕЛЯЙ ПО КАРТАМ, ЧТОБЫ ВЫБРАТЬ ИХ" },
        { "TYPE NAMES OF CARDS TO SPAWN THEM", "ПИШИ НАЗВАНИЯ КАРТ В ЧАТ, ЧТОБЫ ВЫЗВАТЬ ИХ" },
        { "PRESS ENTER TO CHAT", "НАЖМИ ENTER ДЛЯ ЧАТА" },
        { "Enter text...", "Введите сообщение..." },
        { "Enter name", "Введите имя" },
        { "PICK ONE", "ВЫБЕРИ КАРТУ" },
        { "GET OAUTH", "ПОЛУЧИТЬ ТОКЕН" },
        { "TWITCH NAME:", "ИМЯ НА TWITCH:" },
    };

    /// <summary>
    /// Builds a loose comparison key for the reverse card search. It trims, removes spaces,
    /// hyphens, underscores and apostrophes, folds ё into е and uppercases invariantly. For
    /// example, "грави привязь" and the stored "ГРАВИ-ПРИВЯЗЬ" both become "ГРАВИПРИВЯЗЬ". Null or
    /// empty input yields an empty string.
    /// </summary>
    private static string NormalizeSearchKey(string s)
    {
        if (string.IsNullOrEmpty(s)) return string.Empty;
        return s.Trim()
            .Replace(" ", "")
            .Replace("-", "")
            .Replace("_", "")
            .Replace("'", "")
            .Replace("ё", "е")
            .Replace("Ё", "Е")
            .ToUpperInvariant();
    }

    /// <summary>
    /// По русскому названию карты вернуть английский токен (ключ в CardNames).
    /// Точное совпадение или совпадение по префиксу/подстроке (как во вводе чата).
    /// Английский вход не используется.
    /// </summary>
    public static bool TryGetEnglishCardName(string input, out string englishName)
    {
        // englishName stays null on every false return.
        englishName = null;
        if (string.IsNullOrWhiteSpace(input)) return false;
        var raw = input.Trim();
        var hasCyrillic = false;
        for (var i = 0; i < raw.Length; i++)
        {
            var c = raw[i];
            // The two ranges are the basic Russian lowercase and uppercase letters in Unicode. ё
            // and Ё lie outside them and are tested separately. One such letter is enough, and
            // text with none returns false without touching the table.
            if ((c >= '\u0430' && c <= '\u044f') || (c >= '\u0410' && c <= '\u042f') || c == '\u0451' || c == '\u0401')
            {
                hasCyrillic = true;
                break;
            }
        }
        if (!hasCyrillic) return false;
        var query = NormalizeSearchKey(raw);
        if (query.Length == 0) return false;

        // The search runs in falling strictness: exact title, then normalized equality, then
        // prefix, then substring. Each pass returns the first hit in dictionary enumeration order,
        // which Dictionary does not define. When several keys share a Russian value, such as
        // RICCOCHET and RICOCHET, either one may be returned.
        foreach (var kv in CardNames)
        {
            // Compares the trimmed input with the stored Russian value ignoring case, so "феникс"
            // returns PHOENIX.
            if (string.Equals(kv.Value, raw, StringComparison.OrdinalIgnoreCase))
            {
                englishName = kv.Key;
                return true;
            }

            // Catches differences in spacing, hyphens and ё. "точный расчет" normalizes to
            // "ТОЧНЫЙРАСЧЕТ", which equals the normalized value of CAREFUL PLANNING.
            if (string.Equals(NormalizeSearchKey(kv.Value), query, StringComparison.Ordinal))
            {
                englishName = kv.Key;
                return true;
            }
        }

        // Partial matching needs at least two normalized characters, so a single letter never
        // picks a card. The prefix pass covers the whole table before any substring pass. So "лед"
        // resolves only to a value starting with ЛЕД, ЛЕДЯНАЯ АУРА or ЛЕДЯНЫЕ ПУЛИ, whichever
        // enumerates first.
        if (query.Length >= 2)
        {
            foreach (var kv in CardNames)
            {
                if (NormalizeSearchKey(kv.Value).StartsWith(query, StringComparison.Ordinal))
                {
                    englishName = kv.Key;
                    return true;
                }
            }

            // Substring fallback. "пушка" starts no value but appears inside ХРУСТАЛЬНАЯ ПУШКА and
            // СУПЕР ХРУСТАЛЬНАЯ ПУШКА, and the first of these in enumeration order is returned.
            foreach (var kv in CardNames)
            {
                if (NormalizeSearchKey(kv.Value).IndexOf(query, StringComparison.Ordinal) >= 0)
                {
                    englishName = kv.Key;
                    return true;
                }
            }
        }

        // Reached when no pass matched, or when the query is shorter than two characters and the
        // exact passes failed.
        return false;
    }
}
