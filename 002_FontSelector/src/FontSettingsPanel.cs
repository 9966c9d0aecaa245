/*
 * Adds a font picker and a base-size picker beside an existing drop-down in the game's UI once a
 * level has loaded, and saves each choice to the mod configuration. LoadingExt creates a
 * FontSettingsPanel after load if a UIView exists. The panel finds its host panel and a reference
 * drop-down by name, then places a label and two drop-downs at offsets from that reference.
 * Choosing an item writes it into the shared ModInfo.ModConf, saves the whole configuration to
 * ModInfo.configPath and reapplies the font through UpdateFont.UpdateUI. The label text, sprite
 * names and object names come from StringDecoder.GetString, which reads records from an embedded
 * resource, unscrambles them with ByteScrambler, may decompress them, and caches the results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using ColossalFramework.UI;
using ICities;
using UnityEngine;

namespace FontSelector
{
    public class LoadingExt : LoadingExtensionBase
    {
        /// <summary>
        /// Builds the panel only when a UIView is present; without one there is nothing to attach
        /// controls to, so the method returns early.
        /// </summary>
        public override void OnLevelLoaded(LoadMode mode)
        {
            base.OnLevelLoaded(mode);
            UIView view = UnityEngine.Object.FindObjectOfType<UIView>();
            if (view == null)
            {
                return;
            }
            // The instance is not kept in a field; once its controls exist, the handlers it
            // registers on them refer to it.
            new FontSettingsPanel();
        }
    }
}

internal sealed class FontSettingsPanel
{
    /// <summary>
    /// Object name given to every label CreateLabel makes; it is decoded once, when the class is
    /// first used.
    /// </summary>
    private static readonly string LabelObjectName = StringDecoder.GetString(1832277798);

    private UIDropDown fontDropDown;
    private UIDropDown sizeDropDown;
    private UILabel fontLabel;
    /// <summary>
    /// Existing drop-down found by name in FindComponents; its position and parent anchor every
    /// control this class creates.
    /// </summary>
    private UIDropDown referenceDropDown;
    /// <summary>
    /// Host panel found by name; when it is missing, the constructor creates nothing.
    /// </summary>
    private UIPanel optionsPanel;

    /// <summary>
    /// FindComponents must run first, because CreateControls reads referenceDropDown; construction
    /// stops quietly when no options panel was found.
    /// </summary>
    public FontSettingsPanel()
    {
        FindComponents();
        if (optionsPanel == null)
        {
            return;
        }
        CreateControls();
    }

    /// <summary>
    /// Hides and disables the three created controls; any field still null is skipped by
    /// HideComponent.
    /// </summary>
    public void HideControls()
    {
        HideComponent(fontLabel);
        HideComponent(fontDropDown);
        HideComponent(sizeDropDown);
    }

    private void HideComponent(UIComponent component)
    {
        if (component != null)
        {
            component.isVisible = false;
            component.isEnabled = false;
        }
    }

    private void CreateControls()
    {
        // Every position is an offset from the reference drop-down. For example, a reference at
        // (500, 300) gives x = 313 and y = 185, so the label sits at (313, 185), the font list at
        // (500, 190) and the size list at (773, 190).
        float x = referenceDropDown.position.x - 187f;
        float y = referenceDropDown.position.y - 115f;
        fontLabel = CreateLabel(StringDecoder.GetString(1832277773), new Vector3(x, y), 70f, 27f, 1f);
        fontDropDown = CreateDropDown(StringDecoder.GetString(1832277785), new Vector3(x + 187f, y + 5f), 270f);
        sizeDropDown = CreateDropDown(StringDecoder.GetString(1832277870), new Vector3(x + 460f, y + 5f), 52f);

        // A decoded entry is placed ahead of the configured font names; the code below also
        // selects it as the fallback.
        fontDropDown.AddItem(StringDecoder.GetString(1832277515));
        for (int index = 0; index < FontSelector.ModInfo.FontNames.Length; index++)
        {
            fontDropDown.AddItem(FontSelector.ModInfo.FontNames[index]);
        }
        fontDropDown.selectedValue = FontSelector.ModInfo.ModConf.FontName;
        // When the stored name yields an empty selection, the leading entry is selected instead.
        if (fontDropDown.selectedValue == string.Empty)
        {
            fontDropDown.selectedValue = StringDecoder.GetString(1832277515);
        }
        fontDropDown.eventSelectedIndexChanged += OnFontChanged;

        // BaseSizes holds strings, so the stored int is turned into text with ToString to match an
        // item, and OnSizeChanged parses the chosen item back with int.Parse.
        sizeDropDown.items = FontSelector.ModInfo.BaseSizes;
        sizeDropDown.selectedValue = FontSelector.ModInfo.ModConf.BaseSize.ToString();
        if (sizeDropDown.selectedValue == string.Empty)
        {
            sizeDropDown.selectedValue = StringDecoder.GetString(1832277602);
        }
        sizeDropDown.eventSelectedIndexChanged += OnSizeChanged;

        // Each list gets its own vertical scrollbar. This runs after CreateDropDown has set
        // listHeight, which the scrollbar track copies.
        AttachScrollbar(fontDropDown);
        AttachScrollbar(sizeDropDown);
    }

    /// <summary>
    /// Reads the chosen item by index and stores it as the base size. It then writes the whole
    /// configuration to disk and reapplies both font name and size, so the change shows at once.
    /// int.Parse throws if the item text isn't an integer.
    /// </summary>
    private void OnSizeChanged(UIComponent component, int index)
    {
        FontSelector.ModInfo.ModConf.BaseSize = int.Parse((component as UIDropDown).items[index]);
        FontSelector.ModConfiguration.Serialize(FontSelector.ModInfo.configPath, FontSelector.ModInfo.ModConf);
        FontSelector.UpdateFont.UpdateUI(FontSelector.ModInfo.ModConf.FontName, FontSelector.ModInfo.ModConf.BaseSize);
    }

    /// <summary>
    /// Same save-and-apply sequence as OnSizeChanged, for the font name; the leading entry is
    /// stored as a name like any other item.
    /// </summary>
    private void OnFontChanged(UIComponent component, int index)
    {
        FontSelector.ModInfo.ModConf.FontName = (component as UIDropDown).items[index];
        FontSelector.ModConfiguration.Serialize(FontSelector.ModInfo.configPath, FontSelector.ModInfo.ModConf);
        FontSelector.UpdateFont.UpdateUI(FontSelector.ModInfo.ModConf.FontName, FontSelector.ModInfo.ModConf.BaseSize);
    }

    /// <summary>
    /// Creates a drop-down under the reference drop-down's parent, so the given position is in that
    /// parent's coordinate space. It is styled with a fixed height of 28, white text, named sprites
    /// and a 300-pixel popup list.
    /// </summary>
    private UIDropDown CreateDropDown(string name, Vector3 position, float width)
    {
        GameObject dropDownObject = new GameObject(name, typeof(UIDropDown));
        dropDownObject.transform.parent = referenceDropDown.transform.parent;
        referenceDropDown.parent.AttachUIComponent(dropDownObject);

        UIDropDown dropDown = dropDownObject.GetComponent<UIDropDown>();
        dropDown.position = position;
        dropDown.width = width;
        dropDown.height = 28f;
        dropDown.textColor = new Color32(255, 255, 255, 255);
        dropDown.textFieldPadding = new RectOffset(11, 0, 5, 0);
        dropDown.normalBgSprite = StringDecoder.GetString(1832277883);
        dropDown.disabledBgSprite = StringDecoder.GetString(1832277834);
        dropDown.hoveredBgSprite = StringDecoder.GetString(1832277165);
        dropDown.focusedBgSprite = StringDecoder.GetString(1832277173);
        dropDown.listBackground = StringDecoder.GetString(1832277149);
        dropDown.itemHighlight = StringDecoder.GetString(1832277221);
        dropDown.itemHover = StringDecoder.GetString(1832277197);
        // The drop-down serves as its own trigger button, so no separate button component is made.
        dropDown.triggerButton = dropDown;
        dropDown.listPadding = new RectOffset(5, 5, 5, 5);
        // AttachScrollbar copies this height into the scrollbar track, so it must be set before
        // that call.
        dropDown.listHeight = 300;
        dropDown.textColor = new Color32(255, 255, 255, 255);
        dropDown.disabledTextColor = new Color32(50, 50, 50, 255);
        dropDown.popupColor = new Color32(50, 50, 50, 255);
        dropDown.playAudioEvents = true;
        return dropDown;
    }

    /// <summary>
    /// Builds a scrollbar from a track sprite and a thumb sprite, each on its own GameObject
    /// attached under the scrollbar. It then attaches the scrollbar to the drop-down and sets it as
    /// the drop-down's list scrollbar. It starts hidden, with autoHide on.
    /// </summary>
    private void AttachScrollbar(UIDropDown dropDown)
    {
        GameObject scrollbarObject = new GameObject(StringDecoder.GetString(1832277209), typeof(UIScrollbar));
        UIScrollbar scrollbar = scrollbarObject.GetComponent<UIScrollbar>();
        GameObject trackObject = new GameObject(StringDecoder.GetString(1832277203), typeof(UISlicedSprite));
        GameObject thumbObject = new GameObject(StringDecoder.GetString(1832277029), typeof(UISlicedSprite));
        UISlicedSprite track = trackObject.GetComponent<UISlicedSprite>();
        UISlicedSprite thumb = thumbObject.GetComponent<UISlicedSprite>();

        track.spriteName = StringDecoder.GetString(1832277055);
        track.width = 15f;
        track.height = dropDown.listHeight;
        thumb.spriteName = StringDecoder.GetString(1832277002);

        scrollbar.autoHide = true;
        scrollbar.AttachUIComponent(trackObject);
        scrollbar.AttachUIComponent(thumbObject);
        scrollbar.thumbObject = thumb;
        scrollbar.trackObject = track;
        scrollbar.thumbPadding = new RectOffset(1, 0, 0, 0);

        dropDown.AttachUIComponent(scrollbarObject);
        dropDown.listScrollbar = scrollbar;
        scrollbar.width = 15f;
        scrollbar.orientation = UIOrientation.Vertical;
        scrollbar.isVisible = false;
    }

    /// <summary>
    /// Creates a white label as a sibling of the reference drop-down, with the given size and text
    /// scale.
    /// </summary>
    private UILabel CreateLabel(string text, Vector3 position, float width, float height, float textScale)
    {
        GameObject labelObject = new GameObject(LabelObjectName, typeof(UILabel));
        labelObject.transform.parent = referenceDropDown.transform.parent;
        referenceDropDown.parent.AttachUIComponent(labelObject);

        UILabel label = labelObject.GetComponent<UILabel>();
        label.position = position;
        label.width = width;
        label.height = height;
        label.text = text;
        label.textScale = textScale;
        label.textColor = new Color32(255, 255, 255, 255);
        return label;
    }

    /// <summary>
    /// Scans every live UIPanel and UIDropDown for fixed decoded names; when several match, the
    /// last one in the returned array wins. It also applies the saved font once before any controls
    /// exist, so the configured font takes effect after load even when no options panel is found.
    /// </summary>
    private void FindComponents()
    {
        UIView view = UnityEngine.Object.FindObjectOfType<UIView>();
        if (view == null)
        {
            return;
        }
        FontSelector.UpdateFont.UpdateUI(FontSelector.ModInfo.ModConf.FontName, FontSelector.ModInfo.ModConf.BaseSize);

        UIPanel[] panels = UnityEngine.Object.FindObjectsOfType<UIPanel>();
        if (panels == null)
        {
            return;
        }
        foreach (UIPanel panel in panels)
        {
            if (panel.name.Equals(StringDecoder.GetString(1832277009)))
            {
                optionsPanel = panel;
            }
        }

        UIDropDown[] dropDowns = UnityEngine.Object.FindObjectsOfType<UIDropDown>();
        foreach (UIDropDown dropDown in dropDowns)
        {
            if (dropDown.name == StringDecoder.GetString(1832277098))
            {
                referenceDropDown = dropDown;
            }
        }
    }
}

/// <summary>
/// Maps integer ids to strings kept in an embedded manifest resource. The first read opens the
/// resource, reads a key header and derives a stream key from keySeed, storing it in positionKey.
/// Each id is then XORed with that key to give a stream offset. There, a header word gives the
/// flags and the length of a record, which is unscrambled, may be XORed with the assembly's public
/// key token, may be decompressed, and is turned into text.
/// </summary>
internal static class StringDecoder
{
    /// <summary>
    /// Bit flags for the kind of method that triggered the static constructor; GetString masks
    /// these bits when setting tamperState.
    /// </summary>
    [Flags]
    private enum CallerKind
    {
        None = 0,
        Unknown = 1,
        ForeignAssembly = 2,
        RuntimeHandle = 4,
        OwnAssembly = 16
    }

    /// <summary>
    /// Seed computed in the static constructor; it is consumed once to build the stream key and
    /// then reset to zero.
    /// </summary>
    private static int keySeed;
    private static int tamperState;
    /// <summary>
    /// Key read once from the resource header and used for every record; null means each record
    /// reads its own key.
    /// </summary>
    private static byte[] sharedKey;
    private static ResourceStreamReader reader;
    /// <summary>
    /// Per-record key size used when there is no shared key; -1 means each record stores its own
    /// size.
    /// </summary>
    private static short keyLength;
    private static byte[] publicKeyToken;
    /// <summary>
    /// Stream key kept after the first read; later calls reuse it, and key bytes read per record
    /// are XORed with its four bytes.
    /// </summary>
    private static int positionKey;
    private static CallerKind callerKind;
    private static StringCache cache;

    /// <summary>
    /// Runs before the first GetString call. It inspects the method one frame up the stack and
    /// folds a different constant into the seed depending on the case: that method is missing,
    /// belongs to RuntimeMethodHandle, comes from another assembly, or comes from this one. It
    /// records the matching CallerKind flag, then adds the seed to keySeed, so decoding depends on
    /// which case was taken.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringDecoder()
    {
        int baseValue = -1294353809;
        int offset = baseValue + -2108035359;
        // Capacity 44 gives a 128-slot table: 44 doubled is 88, and 16 doubles to 32, 64, then
        // 128.
        cache = new StringCache(44);

        int frameIndex = 1;
        StackTrace stackTrace = new StackTrace();
        StackFrame frame = stackTrace.GetFrame(frameIndex);
        frameIndex--;
        int seed = ~-~-(-~~-~((-1124111501 ^ baseValue) + offset)) ^ ~-(-~-~~-~-~(-715979303 - baseValue - offset));
        MethodBase method = frame == null ? null : frame.GetMethod();
        if (frame != null)
        {
            seed ^= -~~-(-~-~~(baseValue ^ 1789662014 ^ offset));
        }

        Type callerType = method == null ? null : method.DeclaringType;
        if (callerType == typeof(RuntimeMethodHandle))
        {
            callerKind = CallerKind.RuntimeHandle | callerKind;
            seed ^= 401776488 + baseValue + offset + frameIndex;
        }
        else if (callerType == null)
        {
            callerKind = CallerKind.Unknown | callerKind;
            seed ^= -~-~~-(-~-~~(2014674035 ^ baseValue ^ offset));
        }
        else if (callerType.Assembly != typeof(StringDecoder).Assembly)
        {
            seed ^= baseValue + -1383833142 - offset;
            callerKind = CallerKind.ForeignAssembly | callerKind;
        }
        else
        {
            callerKind = CallerKind.OwnAssembly | callerKind;
            seed ^= -~~-~-~-~(baseValue ^ 2014687526 ^ offset) - frameIndex;
        }
        keySeed = seed + keySeed;
    }

    /// <summary>
    /// Expands an LZ-style stream until output is full. A flag byte comes before each group of
    /// eight items and is read lowest bit first. A clear bit copies one literal byte. A set bit
    /// reads two bytes: the top six bits plus 3 are the length, and the low ten bits are the
    /// back-distance. For example, bytes 0x08 0x05 copy 2 + 3 = 5 bytes starting 5 back.
    /// </summary>
    private static void Decompress(byte[] input, int offset, byte[] output)
    {
        int written = 0;
        int flags = 0;
        // Starting at 128 makes the first shift give 256, which forces a flag byte to be read
        // before any item.
        int bit = 128;
        int total = output.Length;
        while (written < total)
        {
            if ((bit = bit << 1) == 256)
            {
                bit = 1;
                flags = input[offset++];
            }
            if ((flags & bit) != 0)
            {
                int count = (input[offset] >> 2) + 3;
                int distance = (input[offset] << 8 | input[offset + 1]) & 1023;
                offset += 2;
                int source = written - distance;
                // A distance reaching before the start of output stops decoding; the remaining
                // output bytes stay zero.
                if (source < 0)
                {
                    return;
                }
                // Copying forward one byte at a time lets the source overlap bytes written in this
                // same run, so a distance of 1 repeats the last byte count times.
                while (--count >= 0 && written < total)
                {
                    output[written++] = output[source++];
                }
            }
            else
            {
                output[written++] = input[offset++];
            }
        }
    }

    /// <summary>
    /// Returns the cached string for id or decodes it from the resource. All of it runs under a
    /// lock on the cache, so the shared reader position and key fields are used by one thread at a
    /// time. The loop repeats for a redirect record, whose four trailing bytes give a new id to
    /// look up.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        int mix = 774458264;
        int delta = 720069419 - mix;
        lock (cache)
        {
            int streamKey;
            int header;
            byte[] key;
            while (true)
            {
                string cached = cache.Get(id);
                if (cached != null)
                {
                    return cached;
                }

                // With no reader open, the resource is opened and key state is built; otherwise
                // the stored positionKey is reused.
                if (reader == null)
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    tamperState |= -718459049 + mix + delta;

                    // The resource name is assembled from computed integers, one or two characters
                    // per integer.
                    StringBuilder nameBuilder = new StringBuilder();
                    int chars = 183468846 - mix ^ delta;
                    nameBuilder.Append((char)chars).Append((char)(chars >> 16));
                    chars = (854227973 ^ mix) - delta;
                    nameBuilder.Append((char)chars).Append((char)(chars >> 16));
                    chars = mix + -182600490 + delta;
                    nameBuilder.Append((char)(chars >> 16)).Append((char)chars);
                    chars = (mix ^ 853834754) - delta;
                    nameBuilder.Append((char)(chars >> 16)).Append((char)chars);
                    chars = 720077616 - mix ^ delta;
                    nameBuilder.Append((char)chars);
                    Stream stream = assembly.GetManifestResourceStream(nameBuilder.ToString());

                    // Inspects the caller again and folds the result into tamperState, which later
                    // decides whether decoding takes its normal path.
                    int frameIndex = 1;
                    StackTrace stackTrace = new StackTrace();
                    tamperState ^= -828840639 + mix - delta | frameIndex;
                    StackFrame frame = stackTrace.GetFrame(frameIndex);
                    frameIndex--;
                    MethodBase caller = frame == null ? null : frame.GetMethod();
                    tamperState ^= frameIndex + (720069291 - mix ^ delta);
                    Type callerType = caller == null ? null : caller.DeclaringType;
                    if (frame == null)
                    {
                        tamperState ^= mix + -719850104 + delta;
                    }
                    bool suspicious = callerType == typeof(RuntimeMethodHandle);
                    tamperState ^= -756327253 ^ mix ^ delta;
                    if (!suspicious)
                    {
                        suspicious = callerType == null;
                        if (suspicious)
                        {
                            tamperState ^= 720288702 - mix - delta;
                        }
                    }
                    if (suspicious == (stackTrace != null))
                    {
                        tamperState ^= 32;
                    }
                    tamperState ^= mix ^ -756333203 ^ delta | frameIndex + 1;

                    reader = new ResourceStreamReader(stream);
                    // The first 16-bit value, XORed with a constant, is the shared key size; zero
                    // means there is no shared key, and the next value is then keyLength.
                    short keySize = (short)(reader.ReadInt16() ^ (short)~-~-(-~~-~(-828835102 + mix - delta)));
                    if (keySize == 0)
                    {
                        keyLength = (short)(reader.ReadInt16() ^ (short)(-~~-~-~-~(720071313 - mix ^ delta)));
                    }
                    else
                    {
                        sharedKey = reader.ReadBytes(keySize);
                    }

                    // If GetName throws, the name is parsed from the assembly's FullName instead.
                    AssemblyName assemblyName;
                    try
                    {
                        assemblyName = assembly.GetName();
                    }
                    catch
                    {
                        assemblyName = new AssemblyName(assembly.FullName);
                    }
                    publicKeyToken = assemblyName.GetPublicKeyToken();
                    // An empty token is changed to null, so later checks need only test for null.
                    if (publicKeyToken != null && publicKeyToken.Length == 0)
                    {
                        publicKeyToken = null;
                    }

                    // keySeed is consumed here and zeroed, so the static-constructor seed affects
                    // only this derivation.
                    streamKey = keySeed;
                    streamKey ^= mix + 846859888 + delta;
                    keySeed = 0;
                    streamKey ^= (mix ^ 1081293682) - delta;

                    int mixed = streamKey;
                    int step = -720069302 + mix + delta;
                    // Runs a generated integer sequence seeded with streamKey and folds every
                    // value into mixed; the result feeds product and so the final stream key.
                    IteratorHolders.IntIteratorOne sequence = new IteratorHolders.IntIteratorOne((-756327415 ^ mix) - delta);
                    sequence.currentB = streamKey;
                    IEnumerator<int> values = ((IEnumerable<int>)sequence).GetEnumerator();
                    try
                    {
                        while (values.MoveNext())
                        {
                            mixed ^= values.Current - step;
                            step -= 3 + mixed >> 8;
                        }
                    }
                    finally
                    {
                        if (values != null)
                        {
                            values.Dispose();
                        }
                    }

                    int product = mixed * (-828852314 + mix ^ delta) % ((mix ^ 718044610) + delta);
                    streamKey ^= mix + -719354361 + delta + ~-(-~~-~-~(828847344 - mix ^ delta));
                    int adjust = 527722782 - mix ^ delta ^ product;
                    streamKey ^= -~-~~-~-~-~(mix + -1129949877 - delta);
                    streamKey += adjust;
                    tamperState = tamperState & (-585849991 ^ mix ^ delta) ^ -720062631 + mix + delta;
                    positionKey = streamKey;
                    // If none of the masked CallerKind bits is set, tamperState is overwritten
                    // with a fixed value.
                    if (((int)callerKind & -~-~-~~-~(828847098 - mix ^ delta)) == 0)
                    {
                        tamperState = mix + -720025457 + delta;
                    }
                }
                else
                {
                    streamKey = positionKey;
                }

                // For one particular tamperState value the method returns a fixed three-character
                // string instead of reading the resource.
                if (tamperState == (mix ^ -756287567 ^ delta))
                {
                    char[] marker = new char[3];
                    marker[0] = (char)(mix + -828847021 - delta);
                    marker[1] = '0';
                    marker[2] = (char)(720069475 - mix ^ delta);
                    return new string(marker);
                }

                // The id is XORed with the stream key and two constants, so each id maps to one
                // fixed byte position in the resource.
                int position = id ^ (mix ^ -2080866819) + delta ^ streamKey;
                position ^= 396516169 + mix - delta;
                reader.GetStream().Position = (long)position;

                // When there is no shared key, the record holds its own key: a size, taken from
                // keyLength or, when keyLength is -1, read and XORed with the position, then that
                // many bytes. Each byte is XORed with a byte of positionKey chosen by index & 3.
                // For example, index 5 uses bits 8 to 15.
                if (sharedKey != null)
                {
                    key = sharedKey;
                }
                else
                {
                    short size;
                    if (keyLength == -1)
                    {
                        size = (short)(reader.ReadInt16() ^ 828819416 - mix + delta ^ position);
                    }
                    else
                    {
                        size = keyLength;
                    }
                    if (size == 0)
                    {
                        key = null;
                    }
                    else
                    {
                        key = reader.ReadBytes(size);
                        for (int index = 0; index != key.Length; index++)
                        {
                            key[index] ^= (byte)(positionKey >> ((index & 3) << 3));
                        }
                    }
                }

                // The unmasked header either equals the redirect marker or carries three flag bits
                // and the payload length.
                header = reader.ReadInt32() ^ position ^ ~-~-(-~~-~-~(1541846768 + mix - delta)) ^ streamKey;
                if (header != (756327411 ^ mix) + delta)
                {
                    break;
                }

                // The four redirect bytes are reordered, with byte 3 as bits 16 to 23 and byte 1
                // as the top byte, then XORed with the negated mask to form the next id.
                byte[] redirect = reader.ReadBytes(4);
                id = -1650624462 - mix - delta ^ streamKey;
                id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
            }

            // skipCache leaves the result out of the cache, and asciiText maps each byte to one
            // char. compressed means the payload starts with a 4-byte length followed by
            // Decompress input. The final mask keeps the payload byte count.
            bool skipCache = (header & mix + -183198507 + delta) != 0;
            bool asciiText = (header & (mix + -1902588933 ^ delta)) != 0;
            bool compressed = (header & (1391156235 ^ mix) - delta) != 0;
            header &= 560411652 - mix ^ delta;
            byte[] data = ByteScrambler.Transform(key, reader.ReadBytes(header));

            // The token step runs when exactly one of two things is true: a token is present, or
            // tamperState differs from a constant. Each byte is XORed with token byte index & 7
            // rotated left by 3; for example, 0x81 becomes 0x0C.
            if ((publicKeyToken != null) != (tamperState != (mix ^ 763313003) + delta))
            {
                for (int index = 0; index < header; index++)
                {
                    byte tokenByte = publicKeyToken[7 & index];
                    tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                    data[index] = (byte)(data[index] ^ tokenByte);
                }
            }

            int check = tamperState - 12;
            int length;
            byte[] plain;
            if (!compressed)
            {
                length = header;
                plain = data;
            }
            else
            {
                // The decompressed length is stored in shuffled order: byte 1 is highest, then
                // byte 0, then byte 3, with byte 2 lowest.
                length = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                plain = new byte[length];
                Decompress(data, 4, plain);
            }

            string result;
            // ASCII decoding needs both the flag and a check value derived from tamperState;
            // otherwise the bytes are read as UTF-16 little-endian.
            if (asciiText && check == (-827239343 + mix ^ delta))
            {
                char[] characters = new char[length];
                for (int index = 0; index < length; index++)
                {
                    characters[index] = (char)plain[index];
                }
                result = new string(characters);
            }
            else
            {
                result = Encoding.Unicode.GetString(plain, 0, plain.Length);
            }

            // check is advanced and compared again; on a mismatch the text is replaced by a number
            // formatted with a one-character format string built from constants.
            check += (-756329590 ^ mix) - delta + (3 & check) << 5;
            if (check != (-827243663 + mix ^ delta))
            {
                int fallback = id + header ^ 829783677 - mix + delta ^ check & (mix ^ -756328648) - delta;
                StringBuilder formatBuilder = new StringBuilder();
                int formatChar = -828847053 + mix ^ delta;
                formatBuilder.Append((char)(byte)formatChar);
                result = fallback.ToString(formatBuilder.ToString());
            }

            // Cached results are interned, so equal strings share one instance. Once the cache
            // holds 44 entries, the stream is closed and the key material is dropped.
            if (!skipCache)
            {
                result = string.Intern(result);
                cache.Set(id, result);
                if (cache.Count() == 44)
                {
                    reader.Close();
                    reader = null;
                    publicKeyToken = null;
                    sharedKey = null;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Open-addressing table from int to string with linear probing. The size is a power of two, so
    /// key &amp; (size - 1) picks the home slot, and a null Value marks an empty slot.
    /// </summary>
    internal sealed class StringCache
    {
        private BucketEntry[] buckets;
        private int count;

        public StringCache()
        {
            buckets = new BucketEntry[16];
        }

        /// <summary>
        /// Picks the smallest power of two that is at least twice the capacity, starting from 16;
        /// if shifting overflows to a negative size, 16 is used.
        /// </summary>
        public StringCache(int capacity)
        {
            int size = 16;
            capacity <<= 1;
            while (size < capacity && size > 0)
            {
                size <<= 1;
            }
            if (size < 0)
            {
                size = 16;
            }
            buckets = new BucketEntry[size];
        }

        public int Count()
        {
            return count;
        }

        /// <summary>
        /// Doubles the table and reinserts every occupied entry by probing from key &amp; (newSize
        /// - 1), recounting the entries as they move. If doubling overflows, the table is left
        /// unchanged.
        /// </summary>
        private void Grow()
        {
            BucketEntry[] oldBuckets = buckets;
            int oldSize = oldBuckets.Length;
            int newSize = oldSize * 2;
            if (newSize <= 0)
            {
                return;
            }
            BucketEntry[] newBuckets = new BucketEntry[newSize];
            int newCount = 0;
            for (int index = 0; index < oldSize; index++)
            {
                string value = oldBuckets[index].Value;
                if (value == null)
                {
                    continue;
                }
                int key = oldBuckets[index].Key;
                int slot = key & newSize - 1;
                while (true)
                {
                    if (newBuckets[slot].Value == null)
                    {
                        newBuckets[slot].Value = value;
                        newBuckets[slot].Key = key;
                        newCount++;
                        break;
                    }
                    slot++;
                    if (slot >= newSize)
                    {
                        slot = 0;
                    }
                }
            }
            buckets = newBuckets;
            count = newCount;
        }

        /// <summary>
        /// Probes from the home slot until it finds the key or an empty slot. The key test comes
        /// first, so an empty slot whose default Key equals the id still returns null. Since Set
        /// keeps the table at most half full, an empty slot always ends the probe.
        /// </summary>
        public string Get(int key)
        {
            BucketEntry[] table = buckets;
            int size = table.Length;
            int slot = key & size - 1;
            while (true)
            {
                if (table[slot].Key == key)
                {
                    return table[slot].Value;
                }
                if (table[slot].Value == null)
                {
                    return null;
                }
                slot++;
                if (slot >= size)
                {
                    slot = 0;
                }
            }
        }

        /// <summary>
        /// Overwrites the value of an existing key or claims the first empty slot on the probe
        /// path. Only a new key raises count, and passing half the size calls Grow; with 128 slots,
        /// the 65th new key doubles the table to 256.
        /// </summary>
        public void Set(int key, string value)
        {
            BucketEntry[] table = buckets;
            int size = table.Length;
            int limit = size >> 1;
            int slot = key & size - 1;
            while (true)
            {
                int existingKey = table[slot].Key;
                bool empty = table[slot].Value == null;
                if (existingKey == key || empty)
                {
                    table[slot].Value = value;
                    if (empty)
                    {
                        table[slot].Key = key;
                        count++;
                        if (count > limit)
                        {
                            Grow();
                        }
                    }
                    return;
                }
                slot++;
                if (slot >= size)
                {
                    slot = 0;
                }
            }
        }

        internal struct BucketEntry
        {
            public int Key;
            public string Value;
        }
    }

    /// <summary>
    /// Little-endian reader over the resource stream with a 4-byte scratch buffer; GetString sets
    /// the stream position directly before each record.
    /// </summary>
    private sealed class ResourceStreamReader
    {
        private Stream stream;
        private byte[] buffer;

        public ResourceStreamReader(Stream stream)
        {
            this.stream = stream;
            buffer = new byte[4];
        }

        public Stream GetStream()
        {
            return stream;
        }

        public short ReadInt16()
        {
            FillBuffer(2);
            return (short)(buffer[0] | buffer[1] << 8);
        }

        /// <summary>
        /// Assembles four bytes lowest first; for example, bytes 01 00 00 00 give 1.
        /// </summary>
        public int ReadInt32()
        {
            FillBuffer(4);
            return buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24;
        }

        private void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }

        /// <summary>
        /// Fills the start of buffer, looping because Stream.Read may return fewer bytes than
        /// asked; reaching the end of the stream throws EndOfStreamException.
        /// </summary>
        private void FillBuffer(int count)
        {
            int read = 0;
            int result;
            if (count == 1)
            {
                result = stream.ReadByte();
                if (result == -1)
                {
                    ThrowEndOfStream();
                }
                buffer[0] = (byte)result;
                return;
            }
            do
            {
                result = stream.Read(buffer, read, count - read);
                if (result == 0)
                {
                    ThrowEndOfStream();
                }
                read += result;
            } while (read < count);
        }

        /// <summary>
        /// The field is cleared before closing, so a second Close leaves the stream alone.
        /// </summary>
        public void Close()
        {
            Stream current = stream;
            stream = null;
            if (current != null)
            {
                current.Close();
            }
            buffer = null;
        }

        /// <summary>
        /// Unlike FillBuffer, this doesn't throw on a short stream: reading stops at the end and
        /// the array is trimmed to the bytes actually read.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            byte[] result = new byte[count];
            int total = 0;
            do
            {
                int read = stream.Read(result, total, count);
                if (read == 0)
                {
                    break;
                }
                total += read;
                count -= read;
            } while (count > 0);
            if (total != result.Length)
            {
                byte[] trimmed = new byte[total];
                Buffer.BlockCopy(result, 0, trimmed, 0, total);
                result = trimmed;
            }
            return result;
        }
    }
}

internal static class ByteScrambler
{
    /// <summary>
    /// Rewrites data in place and returns the same array. Each byte is XORed with key[1], with the
    /// previous input byte plus 3, and with one byte from a linear congruential generator. The
    /// generator advances once per two bytes, low byte first, and is seeded from key[0], key[2] and
    /// a value derived from the length. For example, length 5 with key[1] = 0 starts previous at 16
    /// ^ 7 = 23.
    /// </summary>
    public static byte[] Transform(byte[] key, byte[] data)
    {
        byte keyByte = key[1];
        int length = data.Length;
        byte previous = (byte)(length + 11 ^ keyByte + 7);
        uint state = (key[0] | (uint)key[2] << 8) + ((uint)previous << 3);
        ushort random = 0;
        for (int index = 0; index < length; index++)
        {
            if ((index & 1) == 0)
            {
                state = state * 214013u + 2531011u;
                random = (ushort)(state >> 16);
            }
            byte randomByte = (byte)random;
            // The odd index uses the high byte of the same generator output.
            random >>= 8;
            byte current = data[index];
            data[index] = (byte)(current ^ keyByte ^ previous + 3 ^ randomByte);
            // The chain uses the byte as it was before the XOR, so each output depends only on the
            // input and key, not on earlier outputs.
            previous = current;
        }
        return data;
    }
}
