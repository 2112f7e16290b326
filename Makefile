# Builds LanveNex with Debian's Mono (mcs, resgen) and the stand-ins in stubs/ with gcc.
#   make        bin/: the program, its settings, help page and the stand-in libraries
#   make test   builds and runs the NUnit tests under xvfb-run
BIN := bin
SOURCES := $(shell find src -name '*.cs')
REFS := -r:System.Windows.Forms.dll -r:System.Drawing.dll -r:System.Data.dll -r:System.Xml.dll
NUNIT := /usr/lib/cli/nunit.framework-2.6.3/nunit.framework.dll
RESOURCES := $(BIN)/UiSmartphone.Properties.Resources.resources
TOKEN := stubs/SecIDLibShim/token.c stubs/SecIDLibShim/token.h
CFLAGS := -Wall -Wextra -O2

all: $(BIN)/LanveNex.exe $(BIN)/LanveNex.exe.config $(BIN)/libcoredll.so $(BIN)/libSecIDLibShim.so \
     $(BIN)/lanvenex-issue $(BIN)/SecureID.Config $(BIN)/LanveNex.htm

$(BIN):
	mkdir -p $@

$(RESOURCES): src/Properties/Resources.resx | $(BIN)
	resgen $< $@

$(BIN)/LanveNex.exe: $(SOURCES) $(RESOURCES)
	mcs -nologo -target:winexe -out:$@ $(REFS) -resource:$(RESOURCES) $(SOURCES)

# Mono matches a DllImport's library name exactly, so each spelling gets its own map.
$(BIN)/%.config: Makefile | $(BIN)
	{ echo '<configuration>'; \
	  for d in coredll.dll Coredll.dll CoreDll.dll coredll; do \
	    echo "  <dllmap dll=\"$$d\" target=\"libcoredll.so\"/>"; done; \
	  echo '  <dllmap dll="SecIDLibShim.dll" target="libSecIDLibShim.so"/>'; \
	  echo '</configuration>'; } > $@

$(BIN)/libcoredll.so: stubs/coredll/coredll.c | $(BIN)
	gcc $(CFLAGS) -shared -fPIC -o $@ $<

$(BIN)/libSecIDLibShim.so: stubs/SecIDLibShim/secidlib.c $(TOKEN) | $(BIN)
	gcc $(CFLAGS) -shared -fPIC -o $@ $< stubs/SecIDLibShim/token.c -lssl -lcrypto

$(BIN)/lanvenex-issue: stubs/SecIDLibShim/issue.c $(TOKEN) | $(BIN)
	gcc $(CFLAGS) -o $@ $< stubs/SecIDLibShim/token.c -lcrypto

$(BIN)/SecureID.Config $(BIN)/LanveNex.htm: $(BIN)/%: src/% | $(BIN)
	cp $< $@

# The tests are built together with the program's sources, so they reach its internal classes.
$(BIN)/LanveNexTests.dll: $(SOURCES) $(RESOURCES) $(wildcard tests/*.cs)
	mcs -nologo -target:library -out:$@ $(REFS) -r:$(NUNIT) -resource:$(RESOURCES) $(SOURCES) tests/*.cs

test: all $(BIN)/LanveNexTests.dll $(BIN)/LanveNexTests.dll.config
	cd $(BIN) && MONO_IOMAP=all xvfb-run -a nunit-console -nologo -noshadow LanveNexTests.dll

clean:
	rm -rf $(BIN)

.PHONY: all test clean
