/*
 * Holds the options for a tape format request (serial number, volume name, size and name filters,
 * block size and flags) and checks them. Each field has its own check, and these combine upward:
 * IsFiltersValid joins the size, unit and name checks, and IsValid adds the volume-name and serial
 * checks. Policy turns the filter fields into "size=.../name=..." text through GetSizeFilterPolicy
 * and GetNameFilterPolicy, and gives an empty string when the filters fail. Block size choices are
 * read from RegistryAccess, with a built-in list used when that yields nothing. The copy
 * constructor and CopyValuesFrom copy all nine properties.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using LtfsMgmtLib.AncientCode.PanelCommon;

namespace LtfsMgmtLib.Requests
{
    /// <summary>
    /// オプション:データ形式の指定 を格納するパラメータ群
    /// </summary>
    /// <remarks>
    /// 現状 LtfsMgmtPanel のストレージ形式確認パネルの表示フィールドと 1 対 1
    /// </remarks>
    public class CFormatOptions
    {
        /// <summary>
        /// すべてフィールドを既定値にて初期化するコンストラクタ
        /// </summary>
        public CFormatOptions()
        {
            // Strings start empty rather than null because the validation properties read .Length
            // on them directly; the unit "B" means plain bytes.
            TapeSerialNumber = "";
            TapeVolumeName = "";
            SizeFilter = "";
            SizeFilterUnit = "B";
            NameFilter = "";
            // Goes through DefaultBlockSize, so the initial value is the first registry candidate,
            // or "512KB" when the registry yields none.
            BlockSize = DefaultBlockSize;
            EjectAfterFormat = false;
            PreventPolicyUpdate = false;
            DisableCompression = false;
        }


        /// <summary>
        /// 既存インスタンスのフィールドをコピーするコンストラクタ
        /// </summary>
        /// <param name="roSrc"></param>
        public CFormatOptions(CFormatOptions roSrc)
        {
            // String.Copy throws ArgumentNullException on a null string, so every string property
            // of the source must be non-null.
            TapeSerialNumber    = String.Copy(roSrc.TapeSerialNumber );
            TapeVolumeName      = String.Copy(roSrc.TapeVolumeName   );
            SizeFilter          = String.Copy(roSrc.SizeFilter       );
            SizeFilterUnit      = String.Copy(roSrc.SizeFilterUnit   );
            NameFilter          = String.Copy(roSrc.NameFilter       );
            BlockSize           = String.Copy(roSrc.BlockSize        );
            EjectAfterFormat    = roSrc.EjectAfterFormat;
            PreventPolicyUpdate = roSrc.PreventPolicyUpdate;
            DisableCompression  = roSrc.DisableCompression;
        }

        /// <summary>
        /// [Tape Serial Number] フィールド
        /// </summary>
        public string TapeSerialNumber { get; set; }

        /// <summary>
        /// [Tape Volume Name] フィールド
        /// </summary>
        public string TapeVolumeName { get; set; }

        /// <summary>
        /// [File Size] フィールド
        /// </summary>
        public string SizeFilter { get; set; }

        /// <summary>
        /// [File Size] の単位表記に関するフィールド
        /// </summary>
        public string SizeFilterUnit { get; set; }

        /// <summary>
        /// ネーミングポリシーフィルター指定文字列
        /// </summary>
        public string NameFilter { get; set; }

        /// <summary>
        /// [Block Size] フィールド
        /// </summary>
        public string BlockSize { get; set; }

        /// <summary>
        /// [Eject After Format] フィールド
        /// </summary>
        public bool EjectAfterFormat { get; set; }

        /// <summary>
        /// [Prevent Policy Update]
        /// </summary>
        public bool PreventPolicyUpdate { get; set; }

        /// <summary>
        /// Copied by both copy routes but not read by any validation, policy text or ToString here.
        /// </summary>
        public bool DisableCompression { get; set; }

        /// <summary>
        /// [Tape Serial Number] が現状のフィールド値で正当であれば真、不当なら偽を返す。
        /// </summary>
        public bool IsTapeSerialNumberValid
        {
            get
            {
                // Empty means no serial was given; otherwise it must be exactly six uppercase
                // letters or digits, e.g. "ABC123" passes while "abc123" and "ABC12" fail.
                return (TapeSerialNumber.Length == 0) || Regex.IsMatch(TapeSerialNumber, "^[A-Z0-9]{6}$");
            }
        }

        /// <summary>
        /// [Tape Volume Name] が現状のフィールド値で正当であれば真、不当なら偽を返す。
        /// </summary>
        public bool IsTapeVolumeNameValid
        {
            get
            {
                // An empty name counts as not specified and is accepted.
                if (TapeVolumeName.Length == 0) { return true; }

                const int nMaxLetters = 255;                                         // Volume名に使用できる最大文字数
                char[] cInvalidChars = { ':', '/', '\\', '*', '?', '"', '<', '>', '|' };    // Volume名に使用できない文字

                // Valid when the name is at most 255 characters and contains none of the listed
                // characters, e.g. "Backup 01" passes and "a:b" fails.
                return ((TapeVolumeName.Length <= nMaxLetters) &&
                        (TapeVolumeName.IndexOfAny(cInvalidChars) == (-1)));
            }
        }

        /// <summary>
        /// [File Size] の単位表記フィールドが数値部分の有無に応じて正当なら真、不当な組み合わせなら偽を返す。
        /// </summary>
        /// <remarks>
        /// 単位表記が数値部分と不矛盾なら正当
        /// </remarks>
        public bool IsSizeFilterUnitValid
        {
            get
            {
                bool fIsValid = true;

                // Case is ignored, so the accepted forms are a lone B, K, M or G, then KB, MB or
                // GB, then KiB, MiB or GiB; anything else, such as "TB" or "KBB", fails.
                if (SizeFilterUnit.Length != 0)                                   // [File Size] の単位表記が無しなら正当
                {
                    if (! Regex.IsMatch(SizeFilterUnit, "^[BKMG]$", RegexOptions.IgnoreCase) && // 10進接頭辞単位表記なら正当
                        ! Regex.IsMatch(SizeFilterUnit, "^[KMG]B$", RegexOptions.IgnoreCase) && // 10進接頭辞単位表記なら正当
                        ! Regex.IsMatch(SizeFilterUnit, "^[KMG]iB$", RegexOptions.IgnoreCase))    // 2進接頭辞単位表記なら正当
                    {
                        fIsValid = false;
                    }
                }

                return fIsValid;
            }
        }

        /// <summary>
        /// [File Size] の数値部分が現状のフィールド値で正当であれば真、不当なら偽を返す。
        /// </summary>
        /// <remarks>
        /// 数値部分がペジレスな正整数なら正当
        /// </remarks>
        public bool IsSizeFilterValid
        {
            get
            {
                bool fIsValid = true;

                if (SizeFilter.Length != 0)                                       // 数値入力が無しなら正当
                {
                    try
                    {
                        // Zero, negative values and long.MaxValue itself are turned into an
                        // exception so that the single catch marks them invalid alongside parse
                        // failures; e.g. "0", "-3", "1.5" and "abc" fail, while "007" passes and
                        // later prints as 7.
                        long lResult = long.Parse(SizeFilter);
                        if ((lResult <= 0) || (long.MaxValue <= lResult))
                        {
                            throw new System.OverflowException();
                        }
                    }
                    catch
                    {
                        fIsValid = false;
                    }
                }

                return fIsValid;
            }
        }

        /// <summary>
        /// ネーミングポリシーフィルターの文字列が正当であれば真、不当なら偽を返す。
        /// </summary>
        public bool IsNameFilterValid
        {
            get
            {
                // Only the longest name length is used and the returned policy text is discarded;
                // every name must be under 256 characters, and an empty filter yields 0 and
                // passes.
                int nMaxNameLength;
                GetNameFilterPolicy(out nMaxNameLength);

                return nMaxNameLength < 256;
            }
        }

        /// <summary>
        /// フィルター指定が現状のフィールド値で正当であれば真、不当なら偽を返す。
        /// </summary>
        public bool IsFiltersValid
        {
            get
            {
                // With a size, all three checks must pass; without a size, any name filter makes
                // the whole set invalid, e.g. an empty SizeFilter with NameFilter "*.mp4" gives
                // false.
                return (0 < SizeFilter.Length)
                            ? (IsSizeFilterValid && IsSizeFilterUnitValid && IsNameFilterValid)      // [File Size] があれば，両方が正当なとき全体正当
                            : (NameFilter.Length == 0);                           // [File Size] が無い場合は [Name] も無ければ正当
            }
        }

        /// <summary>
        /// フィールド値 [Tape Serial Number], [Volume Name] に関する正当性が真なら真、不当なら偽を返す。
        /// </summary>
        public bool IsValid
        {
            get
            {
                return IsFiltersValid &&
                       IsTapeVolumeNameValid &&
                       IsTapeSerialNumberValid;
            }
        }

        /// <summary>
        /// フィールド値に関するフィルターポリシー文字列 "size=YYY/name=XXX" を返す。
        /// </summary>
        /// <remarks>
        /// 現状のフィールド値が不当な組み合わせを含むなら空文字列を返す。
        /// </remarks>
        public string Policy
        {
            get
            {
                // Both filter fields empty passes this check and appends nothing, so that case
                // also yields an empty string.
                if (! IsFiltersValid) { return ""; }

                StringBuilder str = new StringBuilder();

                // IsFiltersValid allows a name only alongside a size, so the "/" below always
                // follows a size part; e.g. size "100", unit "kb" and name "a b" give
                // "size=100K/name=a:b".
                if (0 < SizeFilter.Length)
                {
                    str.Append(GetSizeFilterPolicy());
                }

                if (0 < NameFilter.Length)
                {
                    str.Append("/");
                    int nMaxNameLength;
                    str.Append(GetNameFilterPolicy(out nMaxNameLength));
                }

                return str.ToString();
            }
        }

        /// <summary>
        /// [Block Size] 選択肢として登録されている候補文字列の配列を返す。
        /// </summary>
        public string[] AvailableBlockSizes
        {
            get
            {
                // Falls back to "512KB" and "1MB" when the registry yields null or an empty array,
                // so index 0 always exists for DefaultBlockSize.
                string[] ret = RegistryAccess.GetBlockSizeCandidate();
                if ((ret == null) || (ret.Length < 1))
                {
                    ret = new string[] { "512KB", "1MB" };
                }
                return ret;
            }
        }

        /// <summary>
        /// [Block Size] 既定値の文字列を返す。
        /// </summary>
        public string DefaultBlockSize
        {
            // Each call reads the candidates again through AvailableBlockSizes rather than caching
            // them.
            get { return AvailableBlockSizes[0]; }
        }

        /// <summary>
        /// デバッグトレース用の文字列を返す。
        /// </summary>
        public override string ToString()
        {
            StringBuilder strbld = new StringBuilder();
            strbld.Append(GetType().Name);
            strbld.Append("{");
            // Null fields print as the text "null", so tracing still works on partly filled
            // instances.
            strbld.AppendFormat("{0}={1},", "TapeSerialNumber", (TapeSerialNumber == null) ? "null" : TapeSerialNumber);
            strbld.AppendFormat("{0}={1},", "TapeVolumeName",   (TapeVolumeName == null) ? "null" : TapeVolumeName);
            strbld.AppendFormat("{0}={1},", "SizeFilter",       (SizeFilter == null) ? "null" : SizeFilter);
            strbld.AppendFormat("{0}={1},", "SizeFilterUnit",   (SizeFilterUnit == null) ? "null" : SizeFilterUnit);
            strbld.AppendFormat("{0}={1},", "NameFilter",       (NameFilter == null) ? "null" : NameFilter);
            strbld.AppendFormat("{0}={1},", "BlockSize",        (BlockSize == null) ? "null" : BlockSize);
            strbld.AppendFormat("{0}={1},", "EjectAfterFormat", EjectAfterFormat);
            strbld.AppendFormat("{0}={1}",  "PreventPolicyUpdate", PreventPolicyUpdate);
            strbld.Append("}");
            return strbld.ToString();
        }

        /// <summary>
        /// 引数インスタンスにあるフィールド値を当インスタンスにコピーする。
        /// </summary>
        /// <param name="roSrc"></param>
        public void CopyValuesFrom(CFormatOptions roSrc)
        {
            // Same copying as the copy constructor, overwriting all nine properties of this
            // instance; a null source string throws in String.Copy.
            TapeSerialNumber    = String.Copy(roSrc.TapeSerialNumber );
            TapeVolumeName      = String.Copy(roSrc.TapeVolumeName   );
            SizeFilter          = String.Copy(roSrc.SizeFilter       );
            SizeFilterUnit      = String.Copy(roSrc.SizeFilterUnit   );
            NameFilter          = String.Copy(roSrc.NameFilter       );
            BlockSize           = String.Copy(roSrc.BlockSize        );
            EjectAfterFormat    = roSrc.EjectAfterFormat;
            PreventPolicyUpdate = roSrc.PreventPolicyUpdate;
            DisableCompression  = roSrc.DisableCompression;
        }

        /// <summary>
        /// [File Size] フィールド値に対するサイズフィルターポリシー文字列 "size=XXXYY" を返す。
        /// </summary>
        /// <remarks>
        /// サイズフィルターが空欄やポリシー化不可能な場合は null を返す。
        /// ただし単位表記部分が空欄の場合は「バイト」と解釈する。
        /// (XXX:　数値部分、YY: 接頭辞や B を大文字化したアルファベット)
        /// IBM 規定の Editable でない場合は、数値部以外にフィルター機能がない
        /// </remarks>
        public string GetSizeFilterPolicy()
        {
            string str = null;

            // A failing number or unit leaves the result null. Policy calls this only when
            // SizeFilter is non-empty. Parsing again with long.Parse and formatting the result
            // drops leading zeros, e.g. "0050" gives "size=50".
            if (IsSizeFilterValid && IsSizeFilterUnitValid)
            {
                string unitStr;

                if (String.IsNullOrEmpty(SizeFilterUnit))
                {
                                                            // [File Size] の単位表記が無しなら無表記
                    unitStr = "";
                }
                else if (SizeFilterUnit.ToUpper().Equals("B"))
                {
                                                            // [File Size] の単位表記が "B" ならば無表記
                    unitStr = "";
                }
                else
                {                                           // [File Size] の単位表記 Kx は大文字化
                    // Only the prefix letter is kept, so "KiB", "kb" and "K" all become "K" and
                    // "MiB" becomes "M".
                    unitStr = SizeFilterUnit.Substring(0, 1).ToUpper();
                }

                // [File Size] 入力値のペジングを解消
                str = String.Format("size={0}{1}", long.Parse(SizeFilter), unitStr);
            }

            return str;
        }

        /// <summary>
        /// [Name] フィールド値に対するネーミングポリシーフィルターポリシー文字列 "name=AAAAA:BBB" を返す。
        /// </summary>
        /// <remarks>
        /// [Name] フィールドはスラッシュを含んでいてはならない。
        /// スラッシュはネーミングポリシーフィルター文字列のシンタクスで別の意味を持つため
        /// </remarks>
        public string GetNameFilterPolicy(out int nMaxNameLength)
        {
            string strPolicy = "";
            nMaxNameLength = 0;
            // Spaces and slashes both separate names, and empty pieces are dropped, so "a  /b"
            // gives "name=a:b" and no slash reaches the policy text, where "/" separates the size
            // and name parts.
            char[] delim = { ' ', '/' };

            string[] strNames = NameFilter.Split(delim, StringSplitOptions.RemoveEmptyEntries);

            // An empty NameFilter, or one made only of separators, gives "name=" and leaves
            // nMaxNameLength at 0.
            strPolicy = String.Format("name={0}", String.Join(":", strNames));

            // Records the longest single name, which IsNameFilterValid compares against its
            // 256-character limit.
            foreach (string strName in strNames)
            {
                if (nMaxNameLength < strName.Length)
                {
                    nMaxNameLength = strName.Length;
                }
            }

            return strPolicy;
        }
    }

}
