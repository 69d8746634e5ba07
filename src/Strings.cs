/*
 * Holds every wizard text as an array per key, in the same positions as Languages, and turns a
 * language code into that position to fetch a text, a native name or a culture. Get and NativeName
 * both look the code up with Array.IndexOf. An unsupported code gives -1 and then an
 * IndexOutOfRangeException, and an unknown key throws KeyNotFoundException from the dictionary;
 * neither falls back to English. Format and Size build their output with the culture that Culture
 * picks, so decimal and group separators follow the chosen language. Detect supplies the starting
 * code from the operating system's UI language.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MelviVio
{
    /// <summary>
    /// Every text the wizard shows, in the languages that Flags draws. Each key holds its
    /// texts in the order of Languages.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// This order is the index into every array in Texts and into NativeNames. Adding a
        /// language means appending its code here and appending a text at the same position in
        /// every entry and in NativeNames, or Get will throw for it.
        /// </summary>
        public static readonly string[] Languages = { "en", "de", "es" };
        /// <summary>
        /// Parallel to Languages, so NativeName("de") returns "Deutsch". Each name is written in
        /// its own language, so it reads the same whatever language is current.
        /// </summary>
        static readonly string[] NativeNames = { "English", "Deutsch", "Español" };

        /// <summary>
        /// Built once when the class is first used, so Product.Name is joined into the texts at
        /// that moment. Texts with {0} or {1} (stepOf, options.needed, options.free, error.code)
        /// are meant for Format. The others are read with Get, so a literal brace in them only
        /// needs doubling if they are ever passed through Format.
        /// </summary>
        static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>
        {
            ["window"] = new[] { Product.Name + " Setup", Product.Name + " – Installation", "Instalación de " + Product.Name },
            ["tagline"] = new[]
            {
                "The launcher installs the game, keeps it up to date and starts it with one click.",
                "Der Launcher installiert das Spiel, hält es aktuell und startet es mit einem Klick.",
                "El launcher instala el juego, lo mantiene al día y lo inicia con un clic.",
            },
            ["preview"] = new[] { "Preview", "Vorschau", "Vista previa" },
            ["stepOf"] = new[] { "Step {0} of {1}", "Schritt {0} von {1}", "Paso {0} de {1}" },

            ["btn.minimize"] = new[] { "Minimize", "Minimieren", "Minimizar" },
            ["btn.close"] = new[] { "Close", "Schließen", "Cerrar" },
            ["btn.next"] = new[] { "Next", "Weiter", "Siguiente" },
            ["btn.back"] = new[] { "Back", "Zurück", "Atrás" },
            ["btn.install"] = new[] { "Install", "Installieren", "Instalar" },
            ["btn.play"] = new[] { "Play", "Spielen", "Jugar" },
            ["btn.retry"] = new[] { "Try again", "Erneut versuchen", "Reintentar" },

            ["lang.title"] = new[] { "Choose your language", "Sprache wählen", "Elige tu idioma" },
            ["lang.sub"] = new[]
            {
                "Setup and the launcher will use this language.",
                "Die Installation und der Launcher verwenden diese Sprache.",
                "La instalación y el launcher usarán este idioma.",
            },

            ["terms.title"] = new[] { "Terms of use", "Nutzungsbedingungen", "Condiciones de uso" },
            ["terms.sub"] = new[]
            {
                "Please read them and accept them before you install.",
                "Bitte lies sie und stimme ihnen vor der Installation zu.",
                "Léelas y acéptalas antes de instalar.",
            },
            ["terms.body"] = new[]
            {
                "The launcher downloads the game and needs an internet connection to do so. Its use is governed by the terms of use and the privacy policy, which you can read in full through the links below.",
                "Der Launcher lädt das Spiel herunter und braucht dafür eine Internetverbindung. Für seine Nutzung gelten die Nutzungsbedingungen und die Datenschutzerklärung, die du über die Links unten vollständig lesen kannst.",
                "El launcher descarga el juego y para ello necesita conexión a internet. Su uso se rige por las condiciones de uso y la política de privacidad, que puedes leer completas en los enlaces de abajo.",
            },
            ["terms.update"] = new[]
            {
                "The launcher keeps itself and the game up to date automatically.",
                "Der Launcher hält sich und das Spiel automatisch aktuell.",
                "El launcher se mantiene al día, a sí mismo y al juego, de forma automática.",
            },
            ["terms.linkTerms"] = new[] { "Terms of use", "AGB", "Condiciones de uso" },
            ["terms.linkPrivacy"] = new[] { "Privacy policy", "Datenschutzerklärung", "Política de privacidad" },
            ["terms.accept"] = new[]
            {
                "I have read and accept the terms of use and the privacy policy.",
                "Ich habe die AGB und die Datenschutzerklärung gelesen und akzeptiere sie.",
                "He leído y acepto las condiciones de uso y la política de privacidad.",
            },

            ["options.title"] = new[] { "Install options", "Installationsoptionen", "Opciones de instalación" },
            ["options.folder"] = new[] { "Install folder", "Installationsordner", "Carpeta de instalación" },
            ["options.change"] = new[] { "Change…", "Ändern…", "Cambiar…" },
            ["options.pick"] = new[] { "Choose the install folder", "Installationsordner wählen", "Elige la carpeta de instalación" },
            ["options.needed"] = new[] { "{0} needed", "{0} benötigt", "Se necesitan {0}" },
            ["options.free"] = new[] { "{0} free", "{0} frei", "{0} libres" },
            ["options.lowSpace"] = new[]
            {
                "Not enough free space on this drive.",
                "Nicht genug freier Speicher auf diesem Laufwerk.",
                "No hay suficiente espacio libre en esta unidad.",
            },
            ["options.notWritable"] = new[]
            {
                "This folder can't be written to. Please choose another one.",
                "In diesen Ordner kann nicht geschrieben werden. Bitte wähle einen anderen.",
                "No se puede escribir en esta carpeta. Elige otra.",
            },
            ["options.existing"] = new[]
            {
                "The launcher is already installed here and will be updated.",
                "Der Launcher ist hier bereits installiert und wird aktualisiert.",
                "El launcher ya está instalado aquí y se actualizará.",
            },
            ["options.desktop"] = new[] { "Desktop shortcut", "Verknüpfung auf dem Desktop", "Acceso directo en el escritorio" },
            ["options.desktopSub"] = new[]
            {
                "Start the launcher from your desktop.",
                "Starte den Launcher von deinem Desktop aus.",
                "Inicia el launcher desde tu escritorio.",
            },
            ["options.launch"] = new[] { "Start after setup", "Nach der Installation starten", "Iniciar al terminar" },
            ["options.launchSub"] = new[]
            {
                "Opens the launcher as soon as setup is done.",
                "Öffnet den Launcher, sobald die Installation fertig ist.",
                "Abre el launcher en cuanto termine la instalación.",
            },

            ["install.title"] = new[] { "Installing", "Wird installiert", "Instalando" },
            ["install.hint"] = new[]
            {
                "This takes a minute or two. You can keep using your computer meanwhile.",
                "Das dauert ein bis zwei Minuten. Du kannst deinen Computer währenddessen weiter benutzen.",
                "Tardará uno o dos minutos. Mientras tanto puedes seguir usando tu ordenador.",
            },
            ["install.prepare"] = new[] { "Preparing…", "Wird vorbereitet…", "Preparando…" },
            ["install.copy"] = new[] { "Copying files…", "Dateien werden kopiert…", "Copiando archivos…" },
            ["install.finish"] = new[] { "Finishing…", "Wird abgeschlossen…", "Finalizando…" },

            ["done.title"] = new[] { "All set", "Fertig", "Todo listo" },
            ["done.sub"] = new[]
            {
                Product.Name + " is installed. You can close setup now.",
                Product.Name + " ist installiert. Du kannst die Installation jetzt schließen.",
                Product.Name + " está instalado. Ya puedes cerrar la instalación.",
            },
            ["done.subLaunch"] = new[]
            {
                Product.Name + " is installed. Press Play to start the launcher.",
                Product.Name + " ist installiert. Klicke auf Spielen, um den Launcher zu starten.",
                Product.Name + " está instalado. Pulsa Jugar para iniciar el launcher.",
            },

            ["error.title"] = new[] { "Installation failed", "Installation fehlgeschlagen", "La instalación ha fallado" },
            ["error.generic"] = new[]
            {
                "Something went wrong during the installation. Try again, or go back and choose another folder.",
                "Bei der Installation ist etwas schiefgegangen. Versuche es erneut oder gehe zurück und wähle einen anderen Ordner.",
                "Algo ha fallado durante la instalación. Vuelve a intentarlo o regresa y elige otra carpeta.",
            },
            ["error.running"] = new[]
            {
                "The launcher is still running. Close it, then try again.",
                "Der Launcher läuft noch. Schließe ihn und versuche es dann erneut.",
                "El launcher sigue abierto. Ciérralo y vuelve a intentarlo.",
            },
            ["error.code"] = new[] { "Error code: {0}", "Fehlercode: {0}", "Código de error: {0}" },

            ["step.language"] = new[] { "Language", "Sprache", "Idioma" },
            ["step.terms"] = new[] { "Terms", "Bedingungen", "Condiciones" },
            ["step.options"] = new[] { "Options", "Optionen", "Opciones" },
            ["step.install"] = new[] { "Install", "Installation", "Instalación" },
        };

        /// <summary>
        /// The user's UI language where it is one of Languages, else "en".
        /// </summary>
        public static string Detect()
        {
            // TwoLetterISOLanguageName drops the region, so es-MX gives "es" and de-AT gives "de",
            // and both match an entry in Languages.
            var two = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // Any code not in Languages falls back to "en": fr-FR gives "fr", which is not listed.
            // The result can therefore always be passed to Get and NativeName without throwing.
            return Array.IndexOf(Languages, two) >= 0 ? two : "en";
        }

        /// <summary>
        /// Two lookups, first the key in the dictionary, then the language's position in the array.
        /// For example, Get("es", "btn.back") finds index 2 and returns "Atrás". Nothing is cached
        /// and nothing falls back.
        /// </summary>
        public static string Get(string lang, string key) => Texts[key][Array.IndexOf(Languages, lang)];

        /// <summary>
        /// The culture only affects the arguments, such as numbers and dates: Format("de",
        /// "stepOf", 1.5, 4) gives "Schritt 1,5 von 4". If there are fewer arguments than the
        /// text's placeholders, string.Format throws FormatException.
        /// </summary>
        public static string Format(string lang, string key, params object[] args) =>
            string.Format(Culture(lang), Get(lang, key), args);

        /// <summary>
        /// Same index rule as Get: a code outside Languages throws IndexOutOfRangeException.
        /// </summary>
        public static string NativeName(string code) => NativeNames[Array.IndexOf(Languages, code)];

        /// <summary>
        /// Megabytes below one gigabyte, else gigabytes with one decimal, in the language's
        /// number format. Example: 600 MiB gives "600 MB", 1.2 GiB in "de" gives "1,2 GB".
        /// </summary>
        public static string Size(string lang, long bytes)
        {
            // Declaring both as double makes the division below floating-point, so fractions
            // survive. 1024 * 1024 is evaluated as int (1048576) before the conversion, and 1024 *
            // Mb is already double. The units are binary but are labelled MB and GB.
            const double Mb = 1024 * 1024, Gb = 1024 * Mb;
            // The test is strict, so exactly 1 GiB takes the GB branch and shows "1.0 GB". N0
            // rounds and adds group separators, so 1023.6 MiB in en-GB shows "1,024 MB". Trace for
            // 1.2 GiB in "de": 1288490188 bytes / Gb ≈ 1.2, and N1 gives "1,2 GB". A negative
            // count is below Gb and shows as negative megabytes.
            return bytes < Gb
                ? (bytes / Mb).ToString("N0", Culture(lang)) + " MB"
                : (bytes / Gb).ToString("N1", Culture(lang)) + " GB";
        }

        /// <summary>
        /// The same culture that MainWindow upper-cases with: "en" reads as en-GB.
        /// </summary>
        static CultureInfo Culture(string lang) => CultureInfo.GetCultureInfo(lang == "en" ? "en-GB" : lang);
    }
}
