// Stand-in for the game's gallery server (sharePHP): records kept in memory, on the address it is given,
// answering requests in proxy form too, as a client whose proxy setting points here sends them.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class Gallery {
	public class Record {
		public Dictionary<string, string> fields;
		public bool image;
		public bool shared;
	}

	// the record with id N is records[N - 1]
	public static List<Record> records = new List<Record>();

	static void Main(string[] args) {
		Start(args[0]).WaitForShutdown();
	}

	public static WebApplication Start(string url) {
		WebApplication app = WebApplication.Create();
		app.Urls.Add(url);
		app.MapPost("/sharePHP/addRecData.php", async (HttpRequest request) => {
			IFormCollection form = await request.ReadFormAsync();
			records.Add(new Record { fields = form.ToDictionary(f => f.Key, f => f.Value.ToString()) });
			return records.Count.ToString();
		});
		// the file is named "image<id>.jpg"
		app.MapPost("/sharePHP/screenshot.php", async (HttpRequest request) => {
			IFormFile file = (await request.ReadFormAsync()).Files["fileUpload"];
			using(FileStream stream = File.Create(file.FileName))
				await file.CopyToAsync(stream);
			records[int.Parse(Path.GetFileNameWithoutExtension(file.FileName).Substring(5)) - 1].image = true;
			return "ok";
		});
		app.MapGet("/sharePHP/validateID.php", (int id) => {
			if(id < 1 || id > records.Count || !records[id - 1].image)
				return "no";
			records[id - 1].shared = true;
			return "ok";
		});
		app.MapGet("/sharePHP/listRecData.php", () => string.Concat(records.Where(r => r.shared).Select(r => records.IndexOf(r) + 1 + " " + r.fields["By"] + "\n")));
		app.Start();
		return app;
	}
}
