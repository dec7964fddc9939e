/*
 * Registers English and Russian text for every critter, cage, bowl, gift box and coat string
 * through Jotunn's localization. Keys are stored without the leading $ that item and piece configs
 * use, so $cc_cage resolves to the cc_cage entry. Values containing $1 or $2 are templates that
 * take arguments when localized, such as a critter's name. The coat names sit under cc_coat_ keys,
 * one per coat.
 */
using System.Collections.Generic;
using Jotunn.Managers;

namespace CozyCritters;

/// <summary>
/// Register exposes only a single method and must run before any cc_ name is displayed for those
/// names to resolve.
/// </summary>
public static class Texts
{
    /// <summary>
    /// Builds both dictionaries inline and hands each to the same localization object, English
    /// first.
    /// </summary>
    public static void Register()
    {
        // Both languages go into the single localization object returned here.
        var loc = LocalizationManager.Instance.GetLocalization();
        // AddTranslation takes the language by ref, so it needs a variable rather than a literal;
        // the same variable is reassigned for the second table.
        string lang = "English";
        // The cage capacity of four is written into cc_cage_desc and cc_cage_full, so changing it
        // means editing these texts in both languages.
        loc.AddTranslation(ref lang, new Dictionary<string, string>
        {
            ["cc_hamster"] = "Hamster",
            ["cc_guineapig"] = "Guinea pig",
            ["cc_baby"] = "baby",
            ["cc_sleeping"] = "Zzz... sleeping",
            ["cc_hungry"] = "Hungry!",
            ["cc_pet"] = "Pet",
            ["cc_hold"] = "Hold",
            ["cc_pickup"] = "Pick up",
            ["cc_feed"] = "Feed (berries, carrots, seeds, greens)",
            ["cc_food"] = "Food",
            ["cc_mood"] = "Mood",
            ["cc_not_hungry"] = "$1 is not hungry right now",
            ["cc_picked_up"] = "You picked up $1",
            ["cc_name_it"] = "Name your new friend",
            ["cc_baby_born"] = "$1 and $2 had a baby!",
            ["cc_cage"] = "Critter cage",
            ["cc_cage_desc"] = "A cosy wooden home for up to four little critters. Friends in one cage are happier, and happy, well-fed pairs may have babies. Fill the bowl and hungry critters eat by themselves.",
            ["cc_put_in"] = "Put $1 in",
            ["cc_call_home"] = "Call critters home",
            ["cc_let_out"] = "Let everybody out",
            ["cc_let_out_done"] = "The critters scurry out for a walk",
            ["cc_cage_full"] = "The cage is full (4 critters)",
            ["cc_bowl"] = "Bowl:",
            ["cc_fill_bowl"] = "Fill the bowl (berries, carrots, seeds, greens)",
            ["cc_bowl_full"] = "The bowl is full",
            ["cc_bowl_added"] = "Put $1 into the bowl",
            ["cc_called"] = "The critters hurry home",
            ["cc_nobody_to_call"] = "No free critters nearby",
            ["cc_pet_item_desc"] = "A little friend riding in your hand. Drop it to let it run, or put it into a cage. Attack button: pet.",
            ["cc_giftbox"] = "Gift box",
            ["cc_giftbox_desc"] = "Something inside is rustling... Use it to open: a hamster or a guinea pig in a random coat. Some coats are very rare.",
            ["cc_no_room"] = "No room to open the box here",
            ["cc_coat_golden"] = "Golden",
            ["cc_coat_black"] = "Black",
            ["cc_coat_grey"] = "Grey",
            ["cc_coat_greywhite"] = "Grey and white",
            ["cc_coat_cream"] = "Cream",
            ["cc_coat_cinnamon"] = "Cinnamon",
            ["cc_coat_panda"] = "Panda",
            ["cc_coat_sable"] = "Sable",
            ["cc_coat_snow"] = "Snow",
            ["cc_coat_lilac"] = "Lilac",
            ["cc_coat_odingold"] = "Odin's Gold",
            ["cc_coat_ginger"] = "Ginger",
            ["cc_coat_white"] = "White",
            ["cc_coat_gingerwhite"] = "Ginger and white",
            ["cc_coat_dutch"] = "Dutch",
            ["cc_coat_agouti"] = "Agouti",
            ["cc_coat_chocolate"] = "Chocolate",
            ["cc_coat_moon"] = "Moonlight"
        });
        // The Russian table carries the same keys as the English one, so both languages cover the
        // same texts.
        lang = "Russian";
        // $1 and $2 keep the same order as in English, for example in cc_baby_born, so callers
        // pass arguments identically whichever language is active.
        loc.AddTranslation(ref lang, new Dictionary<string, string>
        {
            ["cc_hamster"] = "Хомячок",
            ["cc_guineapig"] = "Морская свинка",
            ["cc_baby"] = "малыш",
            ["cc_sleeping"] = "Хрр... спит",
            ["cc_hungry"] = "Проголодался!",
            ["cc_pet"] = "Погладить",
            ["cc_hold"] = "Удерживать",
            ["cc_pickup"] = "Взять на руки",
            ["cc_feed"] = "Покормить (ягоды, морковь, семена, травки)",
            ["cc_food"] = "Сытость",
            ["cc_mood"] = "Настроение",
            ["cc_not_hungry"] = "$1 пока не голоден",
            ["cc_picked_up"] = "Вы взяли на руки: $1",
            ["cc_name_it"] = "Как назовём нового друга?",
            ["cc_baby_born"] = "У $1 и $2 родился малыш!",
            ["cc_cage"] = "Клетка для грызунов",
            ["cc_cage_desc"] = "Уютный деревянный домик на четырёх зверьков. Вместе им веселее, а сытая и довольная пара может завести малышей. Насыпьте корм в миску, и голодные зверьки поедят сами.",
            ["cc_put_in"] = "Посадить: $1",
            ["cc_call_home"] = "Позвать зверьков домой",
            ["cc_let_out"] = "Выпустить всех погулять",
            ["cc_let_out_done"] = "Зверьки побежали гулять",
            ["cc_cage_full"] = "В клетке нет места (4 зверька)",
            ["cc_bowl"] = "Миска:",
            ["cc_fill_bowl"] = "Насыпать корм (ягоды, морковь, семена, травки)",
            ["cc_bowl_full"] = "Миска полная",
            ["cc_bowl_added"] = "В миску насыпано: $1",
            ["cc_called"] = "Зверьки спешат домой",
            ["cc_nobody_to_call"] = "Рядом нет гуляющих зверьков",
            ["cc_pet_item_desc"] = "Маленький друг у вас в руке. Выбросьте его, чтобы он побегал, или посадите в клетку. Кнопка атаки: погладить.",
            ["cc_giftbox"] = "Подарочная коробка",
            ["cc_giftbox_desc"] = "Внутри что-то шуршит... Используйте, чтобы открыть: хомячок или морская свинка случайной окраски. Некоторые окраски очень редкие.",
            ["cc_no_room"] = "Здесь некуда поставить коробку",
            ["cc_coat_golden"] = "Золотистый",
            ["cc_coat_black"] = "Чёрный",
            ["cc_coat_grey"] = "Серый",
            ["cc_coat_greywhite"] = "Серо-белый",
            ["cc_coat_cream"] = "Кремовый",
            ["cc_coat_cinnamon"] = "Коричный",
            ["cc_coat_panda"] = "Панда",
            ["cc_coat_sable"] = "Соболиный",
            ["cc_coat_snow"] = "Снежный",
            ["cc_coat_lilac"] = "Сиреневый",
            ["cc_coat_odingold"] = "Золото Одина",
            ["cc_coat_ginger"] = "Рыжий",
            ["cc_coat_white"] = "Белый",
            ["cc_coat_gingerwhite"] = "Рыже-белый",
            ["cc_coat_dutch"] = "Голландский",
            ["cc_coat_agouti"] = "Агути",
            ["cc_coat_chocolate"] = "Шоколадный",
            ["cc_coat_moon"] = "Лунный"
        });
    }
}
