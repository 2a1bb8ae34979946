// Stand-in for Firebase.Storage (no registry serves it): an upload is written into a local folder,
// firebase-storage/BUCKET/NAME under the phone's data folder.
namespace Firebase.Storage
{
    public class FirebaseStorage
    {
        readonly string bucket;
        public FirebaseStorage(string storageBucket) { bucket = storageBucket; }
        public FirebaseStorageReference Child(string childRoot) => new(bucket, childRoot);
    }

    public class FirebaseStorageReference
    {
        readonly string bucket, nombre;
        internal FirebaseStorageReference(string bucket, string nombre) { this.bucket = bucket; this.nombre = nombre; }

        public async Task<string> PutAsync(Stream stream)
        {
            string carpeta = Path.Combine(PhoneHost.Telefono.DataDir, "firebase-storage", bucket);
            Directory.CreateDirectory(carpeta);
            string archivo = Path.Combine(carpeta, nombre);
            using (var f = File.Create(archivo))
                await stream.CopyToAsync(f);
            PhoneHost.Telefono.Log("uploaded: " + nombre);
            return new Uri(archivo).AbsoluteUri;
        }
    }
}
