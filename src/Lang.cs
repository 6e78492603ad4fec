using System.Collections.Generic;

namespace PolaroidCompany
{
    /// <summary>
    /// 화면에 나오는 글자. Each key holds its texts in Language order (Korean, English, Chinese,
    /// Japanese); a missing text (null) falls back to English, then Korean, then the key itself.
    /// </summary>
    internal static class Lang
    {
        static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>
        {
            // ---- Items, scan nodes, tooltips ----
            ["cam_name"] = new[] { "폴라로이드 카메라", "Polaroid Camera", "拍立得相机", "ポラロイドカメラ" },
            ["cam_sub"] = new[] { "찍으면 바로 사진이 나오는 카메라", "Instant camera: every shot prints a photo", "即拍即出照片的相机", "撮るとすぐ写真が出るカメラ" },
            ["photo_name"] = new[] { "폴라로이드 사진", "Polaroid Photo", "拍立得照片", "ポラロイド写真" },
            ["photo_sub"] = new[] { "직접 찍은 사진 (팔 수 없음)", "A photo you took (worth nothing)", "你拍的照片（不值钱）", "自分で撮った写真（売れない）" },
            ["tip_aim"] = new[] { "들기 / 찍기 : [LMB]", "Raise / Shoot : [LMB]", "举起 / 拍照 : [LMB]", "構える / 撮る : [LMB]" },
            ["tip_lower"] = new[] { "내리기 : [RMB]", "Lower : [RMB]", "放下 : [RMB]", "下ろす : [RMB]" },
            ["tip_view"] = new[] { "크게 보기 : [LMB]", "View : [LMB]", "查看 : [LMB]", "大きく見る : [LMB]" },
            ["tip_wall"] = new[] { "벽에 붙이기 : [{0}]", "Hang on wall : [{0}]", "挂到墙上 : [{0}]", "壁に貼る : [{0}]" },

            // ---- Terminal info page of the shop entry ----
            ["term_info"] = new[]
            {
                "\n폴라로이드 카메라\n\n찍으면 바로 사진이 나오는 즉석 카메라입니다.\n" +
                "왼쪽 클릭으로 눈높이까지 들고, 휠로 줌, 다시 왼쪽 클릭으로 찍습니다. 오른쪽 클릭으로 내립니다.\n" +
                "사진은 몇 초 동안 현상됩니다. 사진을 들고 왼쪽 클릭하면 크게 보고, 꾸미기 키로 그림과 도장을 더하고, 벽 붙이기 키로 함선 벽에 붙입니다.\n" +
                "사진은 모든 동료에게 보이고 저장 파일에 남습니다.\n\n",
                "\nPolaroid Camera\n\nAn instant camera that prints every shot.\n" +
                "Left click raises it to your eye, the wheel zooms, left click again shoots. Right click lowers it.\n" +
                "Photos develop over a few seconds. Hold a photo and left click to view it large, press the decorate key to draw and add stickers, or the wall key to hang it on the ship wall.\n" +
                "Photos are shared with the whole crew and kept with the save.\n\n",
                "\n拍立得相机\n\n每拍一张都会立即打印出照片的相机。\n" +
                "左键举到眼前，滚轮缩放，再按左键拍照。右键放下。\n" +
                "照片需要几秒钟显影。拿着照片按左键可放大查看，按装饰键可涂鸦和贴贴纸，按挂墙键可挂到飞船墙上。\n" +
                "照片对所有队友可见，并随存档保存。\n\n",
                "\nポラロイドカメラ\n\n撮るとすぐ写真が出てくるインスタントカメラ。\n" +
                "左クリックで目の高さに構え、ホイールでズーム、もう一度左クリックで撮影。右クリックで下ろす。\n" +
                "写真は数秒かけて現像される。写真を持って左クリックで大きく見る、デコキーで落書きやスタンプ、壁貼りキーで船の壁に貼れる。\n" +
                "写真は仲間全員に共有され、セーブに残る。\n\n",
            },

            // ---- Viewfinder ----
            ["vf_zoom"] = new[] { "x{0}", "x{0}", "x{0}", "x{0}" },
            ["vf_hint"] = new[] { "[휠] 줌   [LMB] 찍기   [RMB] 내리기", "[Wheel] Zoom   [LMB] Shoot   [RMB] Lower", "[滚轮] 缩放   [LMB] 拍照   [RMB] 放下", "[ホイール] ズーム   [LMB] 撮る   [RMB] 下ろす" },

            // ---- Photo viewer hints ----
            ["pv_paint"] = new[] { "[{0}] 꾸미기", "[{0}] Decorate", "[{0}] 装饰", "[{0}] デコる" },
            ["pv_close"] = new[] { "[RMB] 닫기", "[RMB] Close", "[RMB] 关闭", "[RMB] 閉じる" },

            // ---- Paint screen ----
            ["pp_title"] = new[] { "사진 꾸미기", "Decorate Photo", "装饰照片", "写真デコ" },
            ["pp_sub"] = new[] { "그림을 그리고 도장을 붙여 보세요", "Draw on it and add stickers", "在照片上涂鸦、贴贴纸", "落書きしてスタンプを貼ろう" },
            ["pp_pen"] = new[] { "펜", "Pen", "画笔", "ペン" },
            ["pp_eraser"] = new[] { "지우개", "Eraser", "橡皮擦", "消しゴム" },
            ["pp_sticker"] = new[] { "도장", "Stickers", "贴纸", "スタンプ" },
            ["pp_color"] = new[] { "색", "Color", "颜色", "色" },
            ["pp_size"] = new[] { "굵기", "Size", "粗细", "太さ" },
            ["pp_thin"] = new[] { "가늘게", "Thin", "细", "細い" },
            ["pp_mid"] = new[] { "보통", "Medium", "中", "普通" },
            ["pp_thick"] = new[] { "굵게", "Thick", "粗", "太い" },
            ["pp_hint_draw"] = new[] { "사진 위를 끌어서 그리기 · Ctrl+Z 되돌리기", "Drag on the photo to draw · Ctrl+Z undo", "在照片上拖动绘画 · Ctrl+Z 撤销", "写真の上をドラッグして描く · Ctrl+Z 元に戻す" },
            ["pp_hint_sticker"] = new[] { "끌어서 옮기기 · Q/E 회전 · 휠 크기 · Del/우클릭 삭제", "Drag to move · Q/E rotate · Wheel size · Del/RMB remove", "拖动移动 · Q/E 旋转 · 滚轮缩放 · Del/右键删除", "ドラッグで移動 · Q/E 回転 · ホイールで大きさ · Del/右クリックで削除" },
            ["pp_hint_place"] = new[] { "사진을 클릭해 도장 붙이기", "Click the photo to place the sticker", "点击照片贴上贴纸", "写真をクリックしてスタンプを貼る" },
            ["pp_undo"] = new[] { "되돌리기", "Undo", "撤销", "元に戻す" },
            ["pp_clear"] = new[] { "모두 지우기", "Clear all", "全部清除", "全部消す" },
            ["pp_cancel"] = new[] { "취소 (Esc)", "Cancel (Esc)", "取消 (Esc)", "キャンセル (Esc)" },
            ["pp_done"] = new[] { "완료 (Enter)", "Done (Enter)", "完成 (Enter)", "完了 (Enter)" },

            // ---- Pose editor (End) ----
            ["pe_title"] = new[] { "자세 편집기", "Pose Editor", "姿势编辑器", "ポーズエディター" },
            ["pe_hint"] = new[] { "값을 골라 -/+ 또는 휠로 바꾸기 · [End] 닫기", "Pick a value, change it with -/+ or the wheel · [End] close", "选择数值，用 -/+ 或滚轮调整 · [End] 关闭", "値を選んで -/+ かホイールで変更 · [End] 閉じる" },
            ["pe_size"] = new[] { "카메라 크기", "Camera size", "相机大小", "カメラの大きさ" },
            ["pe_reset"] = new[] { "기본값으로", "Reset", "恢复默认", "初期値に戻す" },
            ["pe_list"] = new[] { "값 기록 (로그)", "List to log", "输出到日志", "ログに書き出す" },
            ["pe_vf_shown"] = new[] { "뷰파인더: 보임", "Viewfinder: shown", "取景器：显示", "ファインダー：表示" },
            ["pe_vf_hidden"] = new[] { "뷰파인더: 숨김", "Viewfinder: hidden", "取景器：隐藏", "ファインダー：非表示" },
        };

        public static string Get(string key)
        {
            // Before Cfg.Bind has run there is no entry; Korean is the entry's default.
            int lang = (int)(Cfg.Lang != null ? Cfg.Lang.Value : Language.Korean);
            if (!Texts.TryGetValue(key, out string[] t)) return key;
            return At(t, lang) ?? At(t, (int)Language.English) ?? At(t, (int)Language.Korean) ?? key;
        }

        public static string Get(string key, params object[] args) => string.Format(Get(key), args);

        static string At(string[] t, int i) => i >= 0 && i < t.Length ? t[i] : null;
    }
}
