/*
 * Keeps photo JPEGs, drawing and sticker layers, and wall positions in one folder per save file
 * under persistentDataPath/PolaroidCompany/<save name>. Photos are cached in memory by folder and
 * id, and wall poses are loaded lazily for the current folder and rewritten as a whole file on
 * every change. The first read of Dir starts a one-time move of photos from the old BepInEx config
 * folder. File errors are logged as warnings and swallowed, so callers get null or empty defaults.
 * ClearSave deletes the current folder and resets both caches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using BepInEx;
using UnityEngine;

namespace PolaroidCompany
{
    // 사진·꾸미기 레이어·벽 장식 위치를 세이브 파일별 폴더에 보관
    internal static class PhotoStore
    {
        // 세이브가 바뀌면 같은 id라도 다른 사진이라 폴더와 id로 찾는다
        private static readonly Dictionary<(string dir, int id), byte[]> mem = new Dictionary<(string dir, int id), byte[]>();
        /// <summary>
        /// Holds poses only for the folder named in wallsFor, so switching saves makes LoadWalls
        /// reload.
        /// </summary>
        private static readonly Dictionary<int, (Vector3 pos, Quaternion rot)> walls = new Dictionary<int, (Vector3 pos, Quaternion rot)>();
        /// <summary>
        /// Null means nothing is loaded yet, which forces the next LoadWalls to read from disk.
        /// </summary>
        private static string wallsFor;
        private static bool migrated;

        // 세이브 파일 이름별 사진 폴더 — 처음 접근할 때 예전 폴더를 옮긴다
        private static string Dir
        {
            get
            {
                // Falls back to "default" when there is no manager or the save name is empty.
                string save = GameNetworkManager.Instance != null && !string.IsNullOrEmpty(GameNetworkManager.Instance.currentSaveFileName)
                    ? GameNetworkManager.Instance.currentSaveFileName
                    : "default";
                string dir = Path.Combine(Application.persistentDataPath, "PolaroidCompany", save);
                if (!migrated)
                {
                    // Set before MigrateAll runs, so a failing move is tried only once per game
                    // session.
                    migrated = true;
                    MigrateAll();
                }
                return dir;
            }
        }

        // 예전 설정 폴더(BepInEx/config) 안의 사진을 persistentDataPath로 옮김
        public static void MigrateAll()
        {
            migrated = true;
            try
            {
                string oldRoot = Path.Combine(Paths.ConfigPath, "PolaroidCompany");
                string oldPhotos = Path.Combine(oldRoot, "photos");
                // With no old photos folder the method returns here, and nothing is copied or
                // deleted.
                if (!Directory.Exists(oldPhotos)) return;
                foreach (string saveDir in Directory.GetDirectories(oldPhotos))
                {
                    string target = Path.Combine(Application.persistentDataPath, "PolaroidCompany", Path.GetFileName(saveDir));
                    Directory.CreateDirectory(target);
                    foreach (string file in Directory.GetFiles(saveDir))
                    {
                        // For example, "12_stickers.txt" becomes "12_stickers.dat". Files already
                        // at the destination are kept and not overwritten.
                        string dest = Path.Combine(target, Path.GetFileName(file).Replace(".txt", ".dat"));
                        if (!File.Exists(dest))
                            File.Copy(file, dest);
                    }
                }
                // Reached only if every copy succeeded. It removes the whole old root, not just
                // the photos folder. An exception skips it, so the next session tries again.
                Directory.Delete(oldRoot, true);
                Plugin.Log.LogInfo("예전 사진 폴더를 옮김 → " + Path.Combine(Application.persistentDataPath, "PolaroidCompany"));
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("사진 폴더 옮기기 실패: " + e.Message);
            }
        }

        public static void Put(int id, byte[] jpg)
        {
            // The cache is updated before the write, so Get returns these bytes even if the disk
            // write fails.
            mem[(Dir, id)] = jpg;
            try
            {
                Directory.CreateDirectory(Dir);
                File.WriteAllBytes(Path.Combine(Dir, id.ToString() + ".jpg"), jpg);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("사진 저장 실패: " + e.Message);
            }
        }

        public static byte[] Get(int id)
        {
            // A cache hit returns the stored array itself, so callers share one instance.
            if (mem.TryGetValue((Dir, id), out byte[] data)) return data;
            try
            {
                string path = Path.Combine(Dir, id.ToString() + ".jpg");
                if (File.Exists(path))
                {
                    data = File.ReadAllBytes(path);
                    // Only found files are cached, so a missing photo is checked on disk again on
                    // each call.
                    mem[(Dir, id)] = data;
                    return data;
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("사진 읽기 실패: " + e.Message);
            }
            // Null means the photo is in neither cache nor folder, or reading it failed.
            return null;
        }

        // walls.dat: 한 줄에 id;x;y;z;qx;qy;qz;qw
        private static void LoadWalls()
        {
            string dir = Dir;
            if (wallsFor == dir) return;
            // Set before reading, so if a line fails to parse, the partly filled dictionary stays
            // until the folder changes.
            wallsFor = dir;
            walls.Clear();
            try
            {
                string path = Path.Combine(dir, "walls.dat");
                if (!File.Exists(path)) return;
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] parts = line.Split(';', StringSplitOptions.None);
                    // Lines without exactly eight fields, such as a blank trailing line, are
                    // skipped.
                    if (parts.Length != 8) continue;
                    float[] v = new float[7];
                    for (int i = 0; i < 7; i++)
                        v[i] = float.Parse(parts[i + 1], CultureInfo.InvariantCulture);
                    // If an id appears twice, the later line wins.
                    walls[int.Parse(parts[0], CultureInfo.InvariantCulture)] = (new Vector3(v[0], v[1], v[2]), new Quaternion(v[3], v[4], v[5], v[6]));
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("벽 사진 위치 읽기 실패: " + e.Message);
            }
        }

        private static void SaveWalls()
        {
            try
            {
                Directory.CreateDirectory(Dir);
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<int, (Vector3 pos, Quaternion rot)> kv in walls)
                {
                    Vector3 p = kv.Value.pos;
                    Quaternion r = kv.Value.rot;
                    sb.AppendLine(string.Join(";", new string[]
                    {
                        kv.Key.ToString(CultureInfo.InvariantCulture), F(p.x), F(p.y), F(p.z), F(r.x), F(r.y), F(r.z), F(r.w)
                    }));
                }
                // Rewrites the whole file from the dictionary, so removed ids disappear from disk.
                File.WriteAllText(Path.Combine(Dir, "walls.dat"), sb.ToString());
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("벽 사진 위치 저장 실패: " + e.Message);
            }
        }

        private static string F(float v)
        {
            // The "R" round-trip format lets the reloaded float equal the saved one.
            return v.ToString("R", CultureInfo.InvariantCulture);
        }

        // 그림 레이어(png)와 스티커 목록 저장 — 그림이 비면 파일을 지운다
        public static void PutLayers(int id, byte[] png, string stickers)
        {
            try
            {
                Directory.CreateDirectory(Dir);
                string drawPath = Path.Combine(Dir, id.ToString() + "_draw.png");
                string stickerPath = Path.Combine(Dir, id.ToString() + "_stickers.dat");
                // A null or empty drawing deletes the old drawing file instead of writing an empty
                // one.
                if (png != null && png.Length != 0)
                    File.WriteAllBytes(drawPath, png);
                else if (File.Exists(drawPath))
                    File.Delete(drawPath);
                // The sticker file is written on every call, holding an empty string when stickers
                // is null.
                File.WriteAllText(stickerPath, stickers ?? "");
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("꾸미기 저장 실패: " + e.Message);
            }
        }

        public static void GetLayers(int id, out byte[] png, out string stickers)
        {
            // These defaults are what callers get when files are missing or reading fails: an
            // empty array, not null.
            png = new byte[0];
            stickers = "";
            try
            {
                string drawPath = Path.Combine(Dir, id.ToString() + "_draw.png");
                string stickerPath = Path.Combine(Dir, id.ToString() + "_stickers.dat");
                if (File.Exists(drawPath)) png = File.ReadAllBytes(drawPath);
                if (File.Exists(stickerPath)) stickers = File.ReadAllText(stickerPath);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("꾸미기 읽기 실패: " + e.Message);
            }
        }

        public static void SetWall(int id, bool on, Vector3 p, Quaternion r)
        {
            LoadWalls();
            // Removing an id that is not stored returns early and skips the file rewrite.
            if (on)
                walls[id] = (p, r);
            else if (!walls.Remove(id))
                return;
            SaveWalls();
        }

        public static bool GetWall(int id, out Vector3 p, out Quaternion r)
        {
            LoadWalls();
            if (walls.TryGetValue(id, out var entry))
            {
                p = entry.pos;
                r = entry.rot;
                return true;
            }
            // When no pose is stored, it returns false with a zero position and the identity
            // rotation.
            p = Vector3.zero;
            r = Quaternion.identity;
            return false;
        }

        // 해고(세이브 초기화) 시 이 세이브의 사진과 벽 장식을 모두 지움
        public static void ClearSave()
        {
            try
            {
                if (Directory.Exists(Dir))
                    Directory.Delete(Dir, true);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("사진 폴더 정리 실패: " + e.Message);
            }
            // Clears cached photos for every folder, not only the current save.
            mem.Clear();
            walls.Clear();
            // Forces the next LoadWalls to read again, which finds no file and leaves the poses
            // empty.
            wallsFor = null;
            Plugin.Log.LogInfo("[사진] 해고: 사진과 벽 장식을 모두 지웠어요");
        }
    }
}
