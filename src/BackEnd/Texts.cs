/*
 * Localized UI strings indexed by MainActivity.language: 0 English, 1 Catalan, 2 Spanish. Every
 * array needs all three entries.
 */
namespace BackEnd
{
	public static class Texts
	{
		public static string[] Connecting={"No Connection", "No hi ha connexió", "No hay conexión"};
		public static string[] Connecting2={"Connection...", "Connexió...", "Conexión..."};
		
		public static string[] NoConnectionText={"Please, connect to the internet!", "Si us plau, connexió a Internet!", "Por favor, conectarse a Internet!"};	
		public static string[] Cancel={"Cancel","Cancel","Cancelar"};
		
		public static string[] Error={"Error","Error","Error"};

    }
}
