using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Hashing;
using System.Text;

namespace NAsoft_EasyFlow
{
	/// <summary>
	/// The cover flow of the charts in one folder, and the chart selected in it.
	/// </summary>
	public class EasyFlow : MonoBehaviour {

		/// <summary>
		/// While true the flow stands still, as a search is filling it; findpath clears it when the
		/// covers are in.
		/// </summary>
		public bool stopeed;
		public string currentpath;
		List<string> m_files = new List<string>();
		List<GameObject> m_covers = new List<GameObject>();
		int m_selected;
		int m_search;

		private static EasyFlow msInstance = null;
		public static EasyFlow Instance {
			get { return msInstance;}
		}

		void Awake () {
			msInstance = this;
		}

		void OnDestroy () {
			if(msInstance == this)
				msInstance = null;
		}

		/// <summary>
		/// Reads each chart file directly in currentpath, gives it a cover and selects the chart last
		/// played, else the first. A newer search ends this one.
		/// </summary>
		public IEnumerator findpath()
		{
			int search = ++m_search;
			string path = currentpath;
			foreach(GameObject cover in m_covers)
				Destroy(cover);
			m_covers.Clear();
			m_files.Clear();
			m_selected = 0;
			string[] files = Directory.GetFiles(path);
			System.Array.Sort(files, System.StringComparer.Ordinal);
			foreach(string file in files)
			{
				string ext = Path.GetExtension(file).ToLower();
				if(ext != ".bms" && ext != ".bme" && ext != ".bml") {continue;}
				string filename = file.Replace("\\","/");
				preloaddata data = new preloaddata();
				data.filedata = File.ReadAllText(filename, Encoding.Default);
				Texture2D cover = data.preload(path);
				if(cover == null && data.titlefilename == null)
				{
					cover = gamemanager.Instance.nofiletexture;
				}
				else if(cover == null)
				{
					string imagepath = data.path+"/"+data.titlefilename;
					WWW www = new WWW("file://"+imagepath);
					yield return www;
					if(search != m_search) {yield break;}
					cover = www.texture;
					gamemanager.Instance.texturelist[imagepath] = cover;
				}
				gamemanager.Instance.preloadlist[filename] = data;
				GameObject go = new GameObject(Path.GetFileName(filename));
				go.AddComponent<UITexture>().mainTexture = cover;
				go.transform.parent = transform;
				m_files.Add(filename);
				m_covers.Add(go);
				if(filename == gamemanager.Instance.bmsfilename)
					m_selected = m_files.Count-1;
			}
			if(m_files.Count > 0)
			{
				gameObject.SetActive(true);
				uiroot.Instance.transform.FindChild("panel/Center/Info").gameObject.SetActive(true);
				select(m_selected);
			}
			stopeed = false;
		}

		void select(int index)
		{
			m_selected = index;
			string file = m_files[index];
			preloaddata data = gamemanager.Instance.preloadlist[file];
			gamemanager.Instance.bmsfilename = file;
			gamemanager.Instance.bmspath = currentpath;
			gamemanager.Instance.currentCover = m_covers[index].GetComponent<UITexture>().mainTexture as Texture2D;
			gamemanager.Instance.currentcrc = (int)Crc32.HashToUInt32(File.ReadAllBytes(file));
			// The selected cover stands in the middle, the others beside it in file order.
			for(int i = 0; i < m_covers.Count; i++)
				m_covers[i].transform.position = new Vector3((i-index)*300, 0, 0);
			Transform info = uiroot.Instance.transform.FindChild("panel/Center/Info");
			info.FindChild("title").GetComponent<UILabel>().text = trim(data.title);
			info.FindChild("artist").GetComponent<UILabel>().text = trim(data.Artist);
			info.FindChild("genre").GetComponent<UILabel>().text = trim(data.genre);
			info.FindChild("level").GetComponent<UILabel>().text = "LEVEL "+data.level;
			info.FindChild("bpm").GetComponent<UILabel>().text = "BPM "+data.bpm;
		}

		static string trim(string text)
		{
			return text == null ? "" : text.Trim();
		}

		void Update () {
			if(stopeed || m_files.Count == 0) {return;}
			if(Input.GetKeyDown(KeyCode.LeftArrow) && m_selected > 0)
				select(m_selected-1);
			else if(Input.GetKeyDown(KeyCode.RightArrow) && m_selected < m_files.Count-1)
				select(m_selected+1);
		}
	}
}
